/*
 * Draws a chart's axis labels and background grid into a WPF DrawingContext. Data coordinates go
 * to the screen through the caller's TransformGroup. Tick positions come from one INiceNumbers
 * object per axis. Labels are either file-time timestamps or numbers whose decimal count follows
 * the division span. Each grid pass draws faint minor lines from finer divisions first, then
 * darker major lines on top, using the two static pens shared by every call.
 */
using System;
using System.Windows;
using System.Windows.Media;
using CalriRa.TellaTro;

namespace ValraRio.UI
{
    public static class GraphHelpers
    {
        /// <summary>
        /// Time values are read as Windows file times, so a time-axis value must already be in
        /// file-time units.
        /// </summary>
        private static string FormatNumberToString(double number, double divSpan, bool isTime, bool showDate, IFormatProvider ci)
        {
            if (isTime)
            {
                if (showDate)
                    return DateTime.FromFileTime((long)number).ToString("yyyy-MM-dd H:mm:ss", ci);
                else
                    return DateTime.FromFileTime((long)number).ToString("H:mm:ss", ci);
            }
            else
            {
                // A zero span would make Log10 return negative infinity and the decimal count
                // infinite, so integers are used instead.
                if (divSpan == 0) return number.ToString("N0", ci);
                else
                {
                    // Example: a span of 0.05 gives Log10 = -1.30, Floor = -2, and -(-2) + 1 = 3,
                    // so "N3". A span of 250 gives 2 and -1, which is passed to MathChecks.Limit
                    // with bounds 0 and 4.
                    double decimals = Math.Floor(Math.Log10(divSpan));
                    decimals = MathChecks.Limit(-decimals + 1, 0, 4);
                    return number.ToString("N" + decimals, ci);
                }
            }
        }

        public static void DrawLabels(
            DrawingContext dc,
            TransformGroup transform,
            bool xIsTime,
            bool showDate,
            INiceNumbers xSteps,
            INiceNumbers ySteps)
        {
            double margin = 3;
            double yMin = ySteps.Min;

            var brushBlack = new SolidColorBrush(Colors.Black);

            // A fixed en-us culture keeps the digit grouping, decimal separator and date text the
            // same on every machine.
            var ci = System.Globalization.CultureInfo.GetCultureInfo("en-us");
            var typeface = new Typeface("Consolas");

            var brushWhite = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255));

            var xDivisions = xSteps.GetAllDivisions();
            for (int i = 0; i < xDivisions.Length; i++)
            {
                // Each x label is anchored where its division meets the bottom edge, yMin. The
                // text is offset up and right by the margin, with a translucent white box behind
                // it so gridlines don't cross the text.
                var p = transform.Transform(new Point(xDivisions[i], yMin));
                var ft = new FormattedText(
                    FormatNumberToString(
                        xDivisions[i], xSteps.DivSpan, xIsTime, showDate, ci),
                    ci,
                    FlowDirection.LeftToRight,
                    typeface,
                    10,
                    brushBlack);

                p = new Point(p.X + margin, p.Y - ft.Height - margin);
                var r = new Rect(p.X - margin, p.Y - margin, ft.Width + margin * 2, ft.Height + margin * 2);
                dc.DrawRectangle(brushWhite, null, r);

                dc.DrawText(ft, p);
            }


            var yDivisions = ySteps.GetAllDivisions();
            for (int i = 0; i < yDivisions.Length; i++)
            {
                // Y labels are anchored on the left edge, RawMinDouble. They always use numeric
                // formatting, even when the x axis shows time.
                var p = transform.Transform(new Point(xSteps.RawMinDouble, yDivisions[i]));
                var ft = new FormattedText(
                    FormatNumberToString(yDivisions[i], ySteps.DivSpan, false, showDate, ci),
                    ci,
                    FlowDirection.LeftToRight,
                    typeface,
                    10,
                    brushBlack);

                // The first y label is lifted by two label-box heights, which keeps it away from
                // the x labels along the bottom edge.
                if (i == 0)
                {
                    p = new Point(p.X + margin, p.Y - (ft.Height + margin * 2) * 2);
                }
                else
                {
                    p = new Point(p.X + margin, p.Y - ft.Height - margin);
                }
                var r = new Rect(p.X - margin, p.Y - margin, ft.Width + margin * 2, ft.Height + margin * 2);
                dc.DrawRectangle(brushWhite, null, r);
                dc.DrawText(ft, p);
            }
        }

        /// <summary>
        /// The minor pen's alpha of 25 is half the major pen's 50, so major lines stand out where
        /// both are drawn.
        /// </summary>
        private static readonly Pen _minorGridPen = new Pen(
            new SolidColorBrush(Color.FromArgb(25, 0, 0, 0)), 1);
        private static readonly Pen _majorGridPen = new Pen(
            new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)), 1);

        public static void DrawGrid(
            DrawingContext dc,
            TransformGroup transform,
            INiceNumbers xSteps,
            INiceNumbers ySteps)
        {
            // DrawGridlinesX draws horizontal lines at y divisions across the x range.
            // DrawGridlinesY draws vertical lines at x divisions.
            DrawGridlinesX(dc, transform, xSteps, ySteps);
            DrawGridlinesY(dc, transform, xSteps, ySteps);
        }

        private static void DrawGridlinesY(
            DrawingContext dc,
            TransformGroup transform,
            INiceNumbers xSteps,
            INiceNumbers ySteps)
        {
            // Minor lines come from a finer division set and are drawn before the major loop, so
            // major lines overlay any minor lines at the same position.
            var xStepsSub = xSteps.GetMorePreciseDivisions(true, 5, 10);
            var xDivisions = xSteps.GetAllDivisions();
            var xDivisionsSub = xStepsSub.GetAllDivisions();

            for (int i = 0; i < xDivisionsSub.Length; i++)
            {
                var p1 = transform.Transform(new Point(xDivisionsSub[i], ySteps.Min));
                var p2 = transform.Transform(new Point(xDivisionsSub[i], ySteps.Max));
                dc.DrawLine(_minorGridPen, p1, p2);
            }
            for (int i = 0; i < xDivisions.Length; i++)
            {
                var p1 = transform.Transform(new Point(xDivisions[i], ySteps.Min));
                var p2 = transform.Transform(new Point(xDivisions[i], ySteps.Max));
                dc.DrawLine(_majorGridPen, p1, p2);
            }
        }

        private static void DrawGridlinesX(
            DrawingContext dc,
            TransformGroup transform,
            INiceNumbers xSteps,
            INiceNumbers ySteps)
        {
            // Same scheme as the vertical pass, but the first argument to GetMorePreciseDivisions
            // is false here.
            var yStepsSub = ySteps.GetMorePreciseDivisions(false, 5, 10);
            var yDivisions = ySteps.GetAllDivisions();
            var yDivisionsSub = yStepsSub.GetAllDivisions();

            for (int i = 0; i < yDivisionsSub.Length; i++)
            {
                var p1 = transform.Transform(new Point(xSteps.Min, yDivisionsSub[i]));
                var p2 = transform.Transform(new Point(xSteps.Max, yDivisionsSub[i]));
                dc.DrawLine(_minorGridPen, p1, p2);
            }
            for (int i = 0; i < yDivisions.Length; i++)
            {
                var p1 = transform.Transform(new Point(xSteps.Min, yDivisions[i]));
                var p2 = transform.Transform(new Point(xSteps.Max, yDivisions[i]));
                dc.DrawLine(_majorGridPen, p1, p2);
            }
        }
    }
}
