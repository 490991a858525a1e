/*
 * Plots numbered lines of points on a DrawPanel, with vertical x markers, labels and a grid.
 * SetLine turns PointXY lists into stored Point arrays. In FFT mode it first replaces the samples
 * with a windowed spectrum. Nothing is drawn until the panel renders. Then MyDrawPanel_MyDraw
 * recomputes the x range from the stored lines and builds the data-to-pixel transform. With it, it
 * draws the markers, the lines and finally the labels and grid through GraphHelpers. The y range
 * changes only through SetYMinMax or AutoSetYMinMax. Except for ClearGraph, changes show only
 * after InvalidateGraph.
 */
using CalriRa.Data;
using CalriRa.TellaTro;
using CalriRa.TellaTro.Units;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValraRio.UI
{
    public partial class LineGraph : UserControl
    {
        public static readonly double[] RoundingValues = { 0.2, 0.5, 1, 2, 5 };

        public const int NominalAxisDivisions = 10;

        /// <summary>
        /// Cap on points kept per line by SetLine; with more real points, the excess is dropped.
        /// </summary>
        private int _maxPoints = 1024;

        /// <summary>
        /// Indexed by line number when drawing, so only line keys from 0 to the palette length
        /// minus one are drawn.
        /// </summary>
        private Color[] _colorPalette = new Color[8];
        /// <summary>
        /// Sorted by line number, so lines are drawn in ascending key order, and higher keys paint
        /// over lower ones.
        /// </summary>
        private SortedList<int, Point[]> _lines;
        private readonly List<double> _xMarkers;
        /// <summary>
        /// Until SetXMinMax runs with XIsTime set, the time axis spans from construction time to
        /// one hour later.
        /// </summary>
        private NiceTimes _xDivisionsTime = new NiceTimes(DateTimeOffset.Now, DateTimeOffset.Now + CalriRa.TellaTro.Units.Time.FromHours(1), NominalAxisDivisions);
        private NiceNumbers _xDivisions = new NiceNumbers(0, 1, NominalAxisDivisions, RoundingValues);
        private NiceNumbers _yDivisions = new NiceNumbers(0, 1, NominalAxisDivisions, RoundingValues);
        private bool _xIsTime;
        private bool _isFFT;

        public LineGraph()
        {
            InitializeComponent();

            _lines = new SortedList<int, Point[]>();
            _xMarkers = new List<double>();
            myDrawPanel.MyDraw += MyDrawPanel_MyDraw;
        }

        public bool XIsTime
        {
            get => _xIsTime;
            set => _xIsTime = value;
        }

        public NiceNumbers XDivisions => _xDivisions;
        public NiceTimes XDivisionsTime => _xDivisionsTime;

        public NiceNumbers YDivisions => _yDivisions;

        public void SetColors(Color[] newColors)
        {
            _colorPalette = newColors;
        }

        /// <summary>
        /// With no stored points, lmin stays above lmax, so SetYMinMax falls back to the 0 to 1
        /// range.
        /// </summary>
        public bool AutoSetYMinMax()
        {
            double lmax = double.MinValue;
            double lmin = double.MaxValue;

            foreach (KeyValuePair<int, Point[]> line in _lines)
            {
                for (int index = 0; index < line.Value.Length; index++)
                {
                    double y = line.Value[index].Y;
                    if (y > lmax)
                    {
                        lmax = y;
                    }

                    if (y < lmin)
                    {
                        lmin = y;
                    }
                }
            }

            return SetYMinMax(lmin, lmax);
        }

        public void SetMaxPoints(int maxPoints)
        {
            _maxPoints = maxPoints;
        }

        public bool AutoSetXMinMax()
        {
            double lmax = double.MinValue;
            double lmin = double.MaxValue;

            foreach (KeyValuePair<int, Point[]> line in _lines)
            {
                for (int index = 0; index < line.Value.Length; index++)
                {
                    double x = line.Value[index].X;
                    if (x > lmax)
                    {
                        lmax = x;
                    }

                    if (x < lmin)
                    {
                        lmin = x;
                    }
                }
            }

            if (lmax == double.MinValue || lmin == double.MaxValue)
            {
                return SetXMinMax(0, 1);
            }

            return SetXMinMax(lmin, lmax);
        }

        public void SetIsFFT(bool isFFT)
        {
            _isFFT = isFFT;
        }

        public void SetLine(int lineNum, IList<PointXY> points)
        {
            if (points == null || points.Count <= 0)
            {
                DeleteLine(lineNum);
                return;
            }

            // Capacity is the smaller of the input count and the cap, since no more points are
            // ever added.
            var line = new List<Point>(Math.Min(points.Count, _maxPoints));

            if (_isFFT)
            {
                var windowed = new VectorComplex(points.Count);
                for (int index = 0; index < points.Count; index++)
                {
                    // Only Y values go into the transform, each weighted by a Blackman window over
                    // the full count; the input X values are discarded.
                    windowed[index] = points[index].Y * CalriRa.TellaTro.Processing.Windows.WindowBlackman(index, points.Count);
                }

                // Round the length up to a power of two, e.g. 1000 samples give log 10 and
                // fftLength 1024.
                double log = Math.Ceiling(Math.Log(points.Count, 2));
                int fftLength = (int) Math.Pow(2, log);

                VectorComplex fft = windowed.FFT(fftLength);
                for (int index = 0; index < points.Count; index++)
                {
                    // Only the first points.Count bins are kept. X is bin index times sample rate
                    // in kHz over fftLength, e.g. bin 512 of 1024 is half the rate.
                    points[index] = new PointXY(index * MCUProperties.SampleRate.kHz / fftLength, fft[index].Mag);
                }
            }
            
            // Walks the input from its end, so the stored array is in reverse order. When the cap
            // is hit, the last inputs are the ones kept. For example, 1500 points with a cap of
            // 1024 keep indices 1499 down to 476.
            for (int index = points.Count - 1; index >= 0; index--)
            {
                if (points[index].IsReal && line.Count < _maxPoints)
                {
                    line.Add(new Point(points[index].X, points[index].Y));
                }
            }

            _lines[lineNum] = line.ToArray();
        }

        public void DeleteLine(int lineNum)
        {
            if (_lines.ContainsKey(lineNum))
            {
                _lines.Remove(lineNum);
            }
        }

        public void AddXMarker(double x)
        {
            // Exact double equality, so a repeated value is ignored but a nearly equal one is
            // added.
            if (!_xMarkers.Contains(x))
            {
                _xMarkers.Add(x);
            }
        }

        public void ClearXMarkers()
        {
            _xMarkers.Clear();
        }

        public void InvalidateGraph() => myDrawPanel.InvalidateVisual();

        public void ClearLines()
        {
            // Replaces the collection instead of clearing it in place.
            _lines = new SortedList<int, Point[]>();
        }

        public void ClearGraph()
        {
            ClearLines();
            ClearXMarkers();
            InvalidateGraph();
        }

        /// <summary>
        /// A reversed or non-real range becomes 0 to 1. An empty one is widened by half a unit each
        /// way, e.g. 3 and 3 become 2.5 to 3.5. New divisions are built only when the result
        /// differs from the current Min or Max. The return value says whether that happened.
        /// </summary>
        public bool SetYMinMax(double min, double max)
        {
            if (min > max || MathChecks.IsNotReal(min) || MathChecks.IsNotReal(max))
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                min -= 0.5;
                max += 0.5;
            }

            if (_yDivisions.Min != min || _yDivisions.Max != max)
            {
                _yDivisions = new NiceNumbers(min, max, NominalAxisDivisions, RoundingValues);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty range is widened upward by one, e.g. 5 and 5 become 5 to 6. The time axis is
        /// rebuilt only when the numeric divisions change.
        /// </summary>
        private bool SetXMinMax(double min, double max)
        {
            if (min > max || MathChecks.IsNotReal(min) || MathChecks.IsNotReal(max))
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                max += 1;
            }

            if (_xDivisions.Min != min || _xDivisions.Max != max)
            {
                _xDivisions = new NiceNumbers(min, max, NominalAxisDivisions, RoundingValues);
                // Treats the x values as file-time ticks when building the time axis; truncation
                // to long loses any fraction. Only a time graph holds file times.
                if (_xIsTime)
                {
                    _xDivisionsTime = new NiceTimes(DateTimeOffset.FromFileTime((long) min), DateTimeOffset.FromFileTime((long) max), NominalAxisDivisions);
                }
                return true;
            }

            return false;
        }

        private void MyDrawPanel_MyDraw(DrawingContext dc)
        {
            // The x range is always recalculated from the line data before drawing, so any earlier
            // x range is replaced on each render.
            AutoSetXMinMax();

            TransformGroup tg;
            if (_xIsTime)
            {
                // A time graph scales x by the raw bounds of the time divisions rather than the
                // numeric ones.
                tg = myDrawPanel.GetTransform(_xDivisionsTime.RawMinDouble, _xDivisionsTime.RawMaxDouble, _yDivisions.Min, _yDivisions.Max);
            }
            else
            {
                tg = myDrawPanel.GetTransform(_xDivisions.Min, _xDivisions.Max, _yDivisions.Min, _yDivisions.Max);
            }

            Point start;
            Point end;

            Pen markerPen = new Pen(new SolidColorBrush(Colors.GreenYellow), 1);
            // Markers are drawn before the lines, so lines cover them; each spans the full y range
            // at its x value.
            for (int x = 0; x < _xMarkers.Count; x++)
            {
                double markerX = _xMarkers[x];
                start = new Point(markerX, _yDivisions.Min);
                end = new Point(markerX, _yDivisions.Max);

                dc.DrawLine(markerPen, tg.Transform(start), tg.Transform(end));
            }

            // end carries the previous transformed point, so each segment joins consecutive
            // points. The i > 0 check stops the first point of a line from joining the last point
            // of the one before.
            start = default(Point);
            end = default(Point);
            foreach (KeyValuePair<int, Point[]> line in _lines)
            {
                int index = line.Key;
                if (index < 0 || index >= _colorPalette.Length)
                {
                    continue;
                }

                Color lineColor = _colorPalette[index];
                Pen pen = new Pen(new SolidColorBrush(lineColor), 1);
                SolidColorBrush brush = new SolidColorBrush(lineColor);

                for (int i = 0; i < line.Value.Length; i++)
                {
                    Point point = line.Value[i];
                    start = tg.Transform(point);

                    // Each point also gets a filled dot of radius 2, so single-point lines still
                    // show.
                    dc.DrawEllipse(brush, null, start, 2, 2);
                    if (i > 0)
                    {
                        dc.DrawLine(pen, start, end);
                    }

                    end = start;
                }
            }

            if (_xIsTime)
            {
                // Tells the label drawing whether the time axis spans more than one day.
                bool longSpan = (_xDivisionsTime.MaxAsDateTimeOffset - _xDivisionsTime.MinAsDateTimeOffset) > TimeSpan.FromDays(1);
                GraphHelpers.DrawLabels(dc, tg, true, longSpan, _xDivisionsTime, _yDivisions);
                GraphHelpers.DrawGrid(dc, tg, _xDivisionsTime, _yDivisions);
            }
            else
            {
                GraphHelpers.DrawLabels(dc, tg, false, false, _xDivisions, _yDivisions);
                GraphHelpers.DrawGrid(dc, tg, _xDivisions, _yDivisions);
            }
        }
    }
}
