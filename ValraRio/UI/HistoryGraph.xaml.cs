/*
 * Plots one chosen kind of lifetime history from an attached DataInterface on MainLineGraph, with
 * one line per input channel and eight check boxes that enable the channels. Attach subscribes to
 * NewDataReceived, which only marks _newDataAvailable. A DispatcherTimer then checks and clears
 * that mark and calls RefreshGraph, which reads the interface's HistoricalData under _dataLock.
 * Update(HistoricalData) picks a series by _lifetimeDataType and hands it to Update(SortedList),
 * which filters, optionally averages and draws the lines. Text boxes set the Y limits, the
 * averaging, the temperature filter and the correction. Saving writes either the whole history or
 * the newest decay curve to CSV, and closing stops the timer and unsubscribes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using CalriRa;
using CalriRa.Data;
using CalriRa.TellaTro;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using CalriRa.ETThreading;

namespace ValraRio.UI
{
	/// <summary>
	/// Interaction logic for HistoryGraph.xaml
	/// </summary>
	public partial class HistoryGraph : Window
	{
		#region Fields

		/// <summary>
		/// The constructor starts this at 250 ms; Update keeps 250 ms for DecayCurve and switches
		/// to 2 s for every other data type.
		/// </summary>
		private readonly DispatcherTimer _drawUpdateTimer; //how quickly we update

		private double _max = 2;
		/// <summary>
		/// Width of the moving average read from AverageTextBox; 1 or less draws the raw points.
		/// </summary>
		private int _average = 1;

		/// <summary>
		/// Maps each enum name to its value, so the combo box can show strings and a selected
		/// string can be turned back into the enum.
		/// </summary>
		private static readonly Dictionary<string, LifetimeDataType> _dataTypes;
		private LifetimeDataType _lifetimeDataType;

		private double _min;

		/// <summary>
		/// Coefficient passed to GetLifetimeRatioHistory; when parsed from TempCorrTextBox it is
		/// passed through Limit(0, 0.1).
		/// </summary>
		private double _tempCorrectionValue = 0.0054;

		private bool _closed;

		/// <summary>
		/// Guards swapping and reading _dataInterface; Monitor locks are reentrant, so Attach and
		/// RefreshGraph can reach UpdateGUI while already holding it.
		/// </summary>
		private readonly object _dataLock = new object();
		/// <summary>
		/// The set last passed to Update, kept for the save handlers; null until data is attached
		/// or if the interface returns none.
		/// </summary>
		private HistoricalData _lastHistoricalData;

		/// <summary>
		/// Tells MinTextBox_TextChanged that code, not the user, changed the text, so it parses
		/// values but does not touch the graph.
		/// </summary>
		private bool _programmaticChange;

		private bool _doTemperatureCorrection;

		private DataInterface _dataInterface;

		/// <summary>
		/// Index i is channel key i in the history lists and also indexes EnabledInputs and
		/// LineColors, so those need at least eight entries.
		/// </summary>
		private readonly CheckBox[] _inputEnableCheckBoxes = new CheckBox[8];

		/// <summary>
		/// Marked from NewDataReceived, possibly off the UI thread; the timer tick refreshes only
		/// when IfInvalidatedClear returns true.
		/// </summary>
		private InterlockedInvalidation _newDataAvailable;

		static HistoryGraph()
		{
			Array values = Enum.GetValues(typeof(LifetimeDataType));
			_dataTypes = new Dictionary<string, LifetimeDataType>();

			for(int i = 0; i < values.Length; i++)
			{
				LifetimeDataType dataType = (LifetimeDataType)values.GetValue(i);
				_dataTypes[dataType.ToString()] = dataType;
			}
		}

		#endregion

		#region Init
		/// <summary>
		/// Shows the given Y limits and the enabled inputs, then starts the redraw timer; nothing
		/// is plotted until Attach supplies a DataInterface and new data arrives.
		/// </summary>
		public HistoryGraph(ProcessSettings initialSettings, double minYValue, double maxYValue)
		{
			InitializeComponent();

			foreach(KeyValuePair<string, LifetimeDataType> kv in _dataTypes)
			{
				GraphTypeComboBox.Items.Add(kv.Key);
			}

			// If the selection handler runs here, it only records _lifetimeDataType, because
			// RefreshGraph does nothing with no interface attached.
			GraphTypeComboBox.SelectedItem = LifetimeDataType.LifetimeRatio.ToString();

			// The TextChanged handler clears _programmaticChange at its end, so the flag is set again
			// before each assignment. The handler still parses _min and _max but skips the graph,
			// which is why SetYMinMax is called directly below.
			_programmaticChange = true;
			MinTextBox.Text = minYValue.ToString();
			_programmaticChange = true;
			MaxTextBox.Text = maxYValue.ToString();

			MainLineGraph.SetYMinMax(_min, _max);
			MainLineGraph.InvalidateGraph();


			_inputEnableCheckBoxes[0] = Chan1CheckBox;
			_inputEnableCheckBoxes[1] = Chan2CheckBox;
			_inputEnableCheckBoxes[2] = Chan3CheckBox;
			_inputEnableCheckBoxes[3] = Chan4CheckBox;
			_inputEnableCheckBoxes[4] = Chan5CheckBox;
			_inputEnableCheckBoxes[5] = Chan6CheckBox;
			_inputEnableCheckBoxes[6] = Chan7CheckBox;
			_inputEnableCheckBoxes[7] = Chan8CheckBox;

			for(int i = 0; i < _inputEnableCheckBoxes.Length; i++) { _inputEnableCheckBoxes[i].IsChecked = initialSettings.EnabledInputs[i]; }

			TempFilterAmountTextBox.Text = initialSettings.TempFilterAmount.ToString();

			_drawUpdateTimer = new DispatcherTimer();
			_drawUpdateTimer.Tick += _drawUpdateTimer_Tick;
			_drawUpdateTimer.Interval = TimeSpan.FromMilliseconds(250);

			_drawUpdateTimer.Start();
		}
		#endregion

		#region Data Retrieval
		/// <summary>
		/// Names missing from _dataTypes leave the current type unchanged and draw nothing new.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox combo = (ComboBox)sender;
			if(combo.SelectedItem == null) { return; }

			if(_dataTypes.TryGetValue(combo.SelectedItem.ToString(), out var lifetimeDataType))
			{
				_lifetimeDataType = lifetimeDataType;

				RefreshGraph();
			}
		}

		/// <summary>
		/// Runs on the UI thread, so redrawing happens here rather than in the data event handler.
		/// </summary>
		private void _drawUpdateTimer_Tick(object sender, EventArgs e)
		{
			if(_newDataAvailable.IfInvalidatedClear()) { RefreshGraph(); }
		}

		/// <summary>
		/// dataInterface must not be null. Detaching the previous interface first keeps a single
		/// interface raising refreshes. The graph itself redraws on the next data event, not here.
		/// </summary>
		public void Attach(DataInterface dataInterface)
		{
			lock(_dataLock)
			{
				if(_dataInterface != null)
				{
					_dataInterface.NewDataReceived -= _dataInterface_NewDataReceived;
				}

				_dataInterface = dataInterface;

				_dataInterface.NewDataReceived += _dataInterface_NewDataReceived;

				UpdateGUI();
			}
		}

		/// <summary>
		/// Touches no UI element; it only marks the flag that the next timer tick reads.
		/// </summary>
		private void _dataInterface_NewDataReceived(DataInterface obj)
		{
			_newDataAvailable.Invalidate();
		}

		/// <summary>
		/// Shows whether the interface is enabled in the title and colours each channel check box
		/// like its graph line.
		/// </summary>
		public void UpdateGUI()
		{
			lock(_dataLock)
			{
				if(_dataInterface != null)
				{
					if(_dataInterface.Enabled) { Title = "Graphing " + _dataInterface.CommPort + " running"; }
					else { Title = "Graphing " + _dataInterface.CommPort + " stopped"; }

					for(int i = 0; i < _inputEnableCheckBoxes.Length; i++)
					{
						_inputEnableCheckBoxes[i].Foreground = new SolidColorBrush(_dataInterface.ProcessSettings.LineColors[i]);
					}
				}
			}
		}

		private void RefreshGraph()
		{
			lock(_dataLock)
			{
				if(_dataInterface != null)
				{
					Update(_dataInterface.HistoricalData);
				}
			}
		}

		/// <summary>
		/// A null history clears the graph and returns before any series is chosen. Otherwise the
		/// latest temperature goes to TempTextBox, and the filter amount is pushed into the data
		/// before the series is built.
		/// </summary>
		private void Update(HistoricalData historicalData)
		{
			UpdateGUI();

			_lastHistoricalData = historicalData;

			if(historicalData == null)
			{
				MainLineGraph.ClearGraph();
				return;
			}

			MainLineGraph.ClearXMarkers();

			if(_lifetimeDataType == LifetimeDataType.DecayCurve)
			{
				_drawUpdateTimer.Interval = TimeSpan.FromMilliseconds(250);
			}
			else
			{
				_drawUpdateTimer.Interval = TimeSpan.FromSeconds(2);
			}

			if(historicalData.Count > 0)
			{
				TempTextBox.Text = historicalData[historicalData.Count - 1].Temperature.C.ToString("N4") + " C";
			}

			if(ushort.TryParse(TempFilterAmountTextBox.Text, out ushort result))
			{
				historicalData.TempFilterAmount = result;
				// If the property does not keep the value as given, the stored value is written
				// back so the box matches the data.
				if(historicalData.TempFilterAmount != result)
				{
					TempFilterAmountTextBox.Text = historicalData.TempFilterAmount.ToString();
				}
			}

			switch(_lifetimeDataType)
			{
				case LifetimeDataType.Area1: MainLineGraph.XIsTime = true; Update(historicalData.GetArea1History()); break;
				case LifetimeDataType.Area2: MainLineGraph.XIsTime = true; Update(historicalData.GetArea2History()); break;
				case LifetimeDataType.DarkValue: MainLineGraph.XIsTime = true; Update(historicalData.GetDarkHistory()); break;
				case LifetimeDataType.Noise: MainLineGraph.XIsTime = true; Update(historicalData.GetNoiseHistory()); break;
				case LifetimeDataType.DecayCurve:
					MainLineGraph.XIsTime = false;
					MainLineGraph.ClearXMarkers();
					// Vertical markers show the LED window and the area bounds on the curve's X
					// axis, only when at least one collection exists.
					if(historicalData.Count > 0)
					{
						MainLineGraph.AddXMarker(historicalData.MCUSettings.LedStart);
						MainLineGraph.AddXMarker(historicalData.MCUSettings.LedStop);

						MainLineGraph.AddXMarker(historicalData.ProcessSettings.Area1Start);
						MainLineGraph.AddXMarker(historicalData.ProcessSettings.Area2Start);
						MainLineGraph.AddXMarker(historicalData.ProcessSettings.Area2Stop);
					}
					Update(historicalData.GetLastDecayCurves());
					break;
				case LifetimeDataType.MaxValue: MainLineGraph.XIsTime = true; Update(historicalData.GetMaxHistory()); break;
				case LifetimeDataType.LifetimeRatio: MainLineGraph.XIsTime = true; Update(historicalData.GetLifetimeRatioHistory(_doTemperatureCorrection, _tempCorrectionValue)); break;
				case LifetimeDataType.SNR: MainLineGraph.XIsTime = true; Update(historicalData.GetSNRHistory()); break;
				case LifetimeDataType.Temperature: MainLineGraph.XIsTime = true; Update(historicalData.GetTempHistory()); break;
			}
		}

		/// <summary>
		/// Draws one line per history key. Keys outside 0 to 7, or whose check box is unchecked,
		/// are skipped.
		/// </summary>
		private void Update(SortedList<int, List<PointXY>> history)
		{
			MainLineGraph.SetColors(_dataInterface.ProcessSettings.LineColors);

			MainLineGraph.SetMaxPoints(_dataInterface.ProcessSettings.MaxHistory);

			bool[] enabled = new bool[_inputEnableCheckBoxes.Length];
			for(int i = 0; i < _inputEnableCheckBoxes.Length; i++) { enabled[i] = _inputEnableCheckBoxes[i].IsChecked.Value; }

			double minX = double.MaxValue;
			double maxX = double.MinValue;

			foreach(KeyValuePair<int, List<PointXY>> line in history)
			{
				for(int index = 0; index < line.Value.Count; index++)
				{
					double value = line.Value[index].X;

					if(value > maxX) { maxX = value; }
					if(value < minX) { minX = value; }
				}
			}

			MainLineGraph.SetIsFFT(FFTCheckBox.IsChecked.Value);

			// The LifetimeRatio branch reads these two fields before this call updates them, so a
			// changed check box or Temp Corr value shows from the next refresh. TempCorrTextBox
			// has no TextChanged handler, so only refreshes pick up its text.
			_doTemperatureCorrection = TempCorrectionCheckBox.IsChecked.Value;
			if(double.TryParse(TempCorrTextBox.Text, out double correction))
			{
				double correctionLimited = correction.Limit(0, 0.1);
				if(_tempCorrectionValue != correctionLimited)
				{
					_tempCorrectionValue = correctionLimited;
					TempCorrTextBox.Text = _tempCorrectionValue.ToString();
				}
			}

			MainLineGraph.ClearLines();

			foreach(KeyValuePair<int, List<PointXY>> line in history)
			{
				// Raw points are drawn as they are; with averaging, each Y goes through an
				// AverageFilter of width _average. Points are kept only once the filter reports
				// full and only at indices that are multiples of limit.
				if(line.Key >= 0 && line.Key < enabled.Length && enabled[line.Key])
				{
					if(_average <= 1)
					{
						MainLineGraph.SetLine(line.Key, line.Value.ToArray());
					}
					else
					{
						List<PointXY> avg = new List<PointXY>(line.Value.Count);

						AverageFilter filter = new AverageFilter(_average);

						// Example: _average 5 gives 2.5, and Math.Round rounds the midpoint to
						// even, so limit is 2 and every second index is kept.
						int limit = ((int)Math.Round((double)_average / 2)).Limit(1, 10000);

						for(int i = 0; i < line.Value.Count; i++)
						{
							double x = line.Value[i].X;
							double y = filter.Filter(line.Value[i].Y);

							if(filter.IsFull)
							{
								if(i % limit == 0)
								{ avg.Add(new PointXY(x, y)); }
							}
						}

						MainLineGraph.SetLine(line.Key, avg);
					}
				}
			}

			MainLineGraph.InvalidateGraph();
		}
		#endregion

		#region Events
		public bool IsClosed => _closed;

		/// <summary>
		/// Sets _closed last, after the timer has stopped and the handler is detached.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// A closed window no longer redraws or listens to the interface.
			_drawUpdateTimer.Stop();
			lock(_dataLock)
			{
				if(_dataInterface != null) { _dataInterface.NewDataReceived -= _dataInterface_NewDataReceived; }
			}

			_closed = true;
		}

		/// <summary>
		/// Reads the Min, Max and Average boxes together on every call. The null checks cover calls
		/// made during InitializeComponent, before all named elements exist. A changed average
		/// rebuilds the lines from the history, while changed limits only redraw.
		/// </summary>
		private void MinTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			int average = _average;

			if(MinTextBox != null)
			{
				if(double.TryParse(MinTextBox.Text, out double result)) { _min = result; }
			}
			if(MaxTextBox != null)
			{
				if(double.TryParse(MaxTextBox.Text, out double result)) { _max = result; }
			}
			if(AverageTextBox != null)
			{
				if(int.TryParse(AverageTextBox.Text, out int result)) { _average = result; }
			}

			if(MainLineGraph != null && !_programmaticChange)
			{
				bool refresh = MainLineGraph.SetYMinMax(_min, _max);
				if(average != _average) { RefreshGraph(); }
				else if(refresh) { MainLineGraph.InvalidateGraph(); }
			}

			// Cleared on every call, so each programmatic assignment must set the flag again just
			// before it.
			_programmaticChange = false;
		}

		private void TempFilterAmountTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			RefreshGraph();
		}

		/// <summary>
		/// Lets the graph choose its own Y range, then mirrors that range into the text boxes
		/// without triggering another rescale.
		/// </summary>
		private void AutoScaleButton_Click(object sender, RoutedEventArgs e)
		{
			MainLineGraph.AutoSetYMinMax();

			_programmaticChange = true;
			MinTextBox.Text = MainLineGraph.YDivisions.Min.ToString();
			_programmaticChange = true;
			MaxTextBox.Text = MainLineGraph.YDivisions.Max.ToString();
			// Cleared here too, for when the text was already shown and no TextChanged ran.
			_programmaticChange = false;

			MainLineGraph.InvalidateGraph();
		}

		/// <summary>
		/// DecayCurve saves only the newest raw curve; every other type saves the full recorded
		/// history.
		/// </summary>
		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			if(_lastHistoricalData == null) { return; }

			if(_lifetimeDataType == LifetimeDataType.DecayCurve) { SaveDecayCurve(); }
			else { SaveHistory(); }
		}

		private void SaveHistory()
		{
			Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog()
			{
				FileName = "Recording_" + DateTimeOffset.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv",
				Filter = "CSV|*.csv",
				Title = "Comma Seperated Values (CSV)"
			};

			saveFile.FileOk += RecordFileSaveOK;

			saveFile.ShowDialog();
		}

		private void SaveDecayCurve()
		{
			Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog()
			{
				FileName = "Raw_" + DateTimeOffset.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv",
				Filter = "CSV|*.csv",
				Title = "Comma Seperated Values (CSV)"
			};

			saveFile.FileOk += RawFileSaveOK;

			saveFile.ShowDialog();
		}

		/// <summary>
		/// Runs from FileOk. Headers are written before the first collection and again whenever
		/// ProcessOrMCUSettingsDiff reports that settings changed from the previous one, so each
		/// block of rows in the CSV carries its own settings.
		/// </summary>
		private void RecordFileSaveOK(object sender, CancelEventArgs e)
		{
			if(_lastHistoricalData == null) { return; }
			if(_lastHistoricalData.Count > 0)
			{
				LifetimeCollection prev = null;

				using(Stream writer = ((Microsoft.Win32.SaveFileDialog)sender).OpenFile())
				{
					int index = 0;

					foreach(LifetimeCollection item in _lastHistoricalData)
					{
						if(index == 0 || (prev?.ProcessOrMCUSettingsDiff(item) ?? false))
						{
							item.SaveSettingsHeaderToFile(writer);
							item.SaveDataHeaderToFile(writer);
						}

						item.SaveDataToFile(writer, index);

						index++;
						prev = item;
					}
				}
			}
		}

		/// <summary>
		/// Writes only the newest collection, using the FFT check box state; any exception while
		/// opening or writing is shown in a message box with the file name.
		/// </summary>
		private void RawFileSaveOK(object sender, CancelEventArgs e)
		{
			if(_lastHistoricalData == null) { return; }
			if(_lastHistoricalData.Count > 0)
			{
				try
				{
					using(Stream writer = ((Microsoft.Win32.SaveFileDialog)sender).OpenFile())
					{
						DataSaver.SaveRaw(_lastHistoricalData[_lastHistoricalData.Count - 1], FFTCheckBox.IsChecked.Value, writer);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("Error saving to file: " + ((Microsoft.Win32.SaveFileDialog)sender).FileName + "\r\n\r\n" + ex.Message);
				}
			}
		}
		#endregion
	}
}
