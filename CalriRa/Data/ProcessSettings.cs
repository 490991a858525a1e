/*
 * Keeps the host-side processing settings as typed setting objects gathered in one
 * SettingsCollection, so that setting by name, listing, copying and comparing all go through that
 * collection. Mark is kept outside the collection, so Copy carries it over by hand and IsDifferent
 * ignores it. The ValidateSettings overloads check these values against a device's MCUSettings,
 * covering sample timing, window size and LED stop, and against each other. With force set, Force
 * first pulls the values into range and then the check runs.
 */
using System;
using System.Windows.Media;
using CalriRa.TellaTro.Units;
using CalriRa.Graphics;
using CalriRa.Settings;
using Time = CalriRa.TellaTro.Units.Time;

namespace CalriRa.Data
{
	/// <summary>
	/// Host-side processing settings. Times are in whole microseconds, which are used directly as
	/// sample indexes.
	/// </summary>
	public class ProcessSettings
	{
		/// <summary>
		/// Sizes the line color array, the generated color list and the EnabledInputs list, so
		/// these three always hold the same count.
		/// </summary>
		public const int NumOfInputs = 8;

		public static readonly string SettingsDescription = "Below are settings for how the computer works with the data being received by the Lifetime measurement device.";

		private readonly SettingsCollection _allSettings;
		private readonly StringSetting _defaultCOMPort;
		private readonly BooleanListSetting _enabledInputs;
		private readonly UShortSetting _area1Start;
		private readonly UShortSetting _area2Start;
		private readonly UShortSetting _area2Stop;
		private readonly TimeSetting _sampleInterval;
		private readonly UShortSetting _averages;
		private string _mark;
		private readonly UShortSetting _filterAmount;
		private readonly UShortSetting _maxHistory;
		private readonly DoubleSetting _graphYMinDefault;
		private readonly DoubleSetting _graphYMaxDefault;
		private readonly ColorSetting[] _lineColors = new ColorSetting[NumOfInputs];
		private readonly UShortSetting _tempFilterAmount;
		private readonly BooleanSetting _autoRecordOnStart;

		public ProcessSettings()
		{
			_mark = "";
			var colorList = ColorList.GetColorVer1(NumOfInputs);
			for (var i = 0; i < _lineColors.Length; i++)
			{
				var inputNumString = (i + 1).ToString();
				// Setting names are one-based: index 0 becomes LineColor1.
				_lineColors[i] = new ColorSetting("LineColor" + inputNumString,
					"Color for graphing for input #" + inputNumString +
					". Formatted as #AARRGGBB - alpha, red, green, blue, as a two-digit hexadecimal number.",
					colorList[i], true);
			}
			_defaultCOMPort = new StringSetting("DefaultCOMPort",
				"The COM port to be automatically selected if it is available. Otherwise the first available COM port will be selected automatically.",
				"");
			_enabledInputs = new BooleanListSetting("EnabledInputs",
				"A list of \"T\" and \"F\" denoting whether the input is enabled for graphing and display or not. Input 1 is the first character, input 2 is the second, and so on.",
				NumOfInputs, true);
			// The bounds are staggered by one across the three area settings (10/998, 11/999,
			// 12/1000), so a strictly increasing Area1Start < Area2Start < Area2Stop can always be
			// chosen.
			_area1Start = new UShortSetting("Area1Start",
				"The starting time, in whole us, of the first Area to be used in the ratio calculation.",
				105, 10, 998);
			_area2Start = new UShortSetting("Area2Start",
				"The starting time, in whole us, of the second Area to be used in the ratio calculation (also the end of the first Area).",
				135, 11, 999);
			_area2Stop = new UShortSetting("Area2Stop",
				"The ending time, in whole us, of the second Area to be used in the ratio calculation.",
				300, 12, 1000);
			// The lower bound of 1 matters because Averages is a divisor in both Force and
			// ValidateSettings.
			_averages = new UShortSetting("Averages",
				"The number of averages done on the computer side with the results from the device.", 1, 1,
				ushort.MaxValue);
			_sampleInterval = new TimeSetting("SampleInterval",
				"How often to request a sample from the device in seconds.",
				Time.FromSeconds(5),
				Time.FromSeconds(0.1),
				Time.FromHours(1));
			_filterAmount = new UShortSetting("FilterAmount",
				"A FIR filter with a Blackman window is used to filter each sample in time (smooths the decay curve). The actual size of the filter is 2x this setting +1 creating an odd-numbered filter which will perfectly align the resulting filtered values with the original values. A setting of 0 disables this feature.",
				0, 0, 50);
			_maxHistory = new UShortSetting("MaxHistory",
				"Maximum number of points to show in the graph.",
				20000, 1, 32768);
			_graphYMinDefault = new DoubleSetting("GraphYMin",
				"Default minimum Y value to be shown on the graph.",
				0, -1000, 1000);
			_graphYMaxDefault = new DoubleSetting("GraphYMax",
				"Default maximum Y value to be shown on the graph.",
				10, -1000, 1000);
			_tempFilterAmount = new UShortSetting("TemperatureFilterAmount",
				"Amount of samples to use in filtering for temperature displayed or for temperature compensation.",
				10, 1, 64);
			_autoRecordOnStart = new BooleanSetting("AutoRecordOnStart",
				"If \"T\", automatically start recording when program launches. Will prompt the user for a save location. If \"F\", recording will have to be initiated manually.",
				true);
			// Mark is not part of this collection, so TrySetSetting and GetAllSettings never see
			// it. The line colors are appended after the others.
			_allSettings = new SettingsCollection
			{
				_defaultCOMPort,
				_autoRecordOnStart,
				_enabledInputs,
				_area1Start,
				_area2Start,
				_area2Stop,
				_averages,
				_sampleInterval,
				_filterAmount,
				_maxHistory,
				_graphYMinDefault,
				_graphYMaxDefault,
				_tempFilterAmount
			};
			foreach (var lineColor in _lineColors)
				_allSettings.Add(lineColor);
		}

		public bool TrySetSetting(string setting, string value)
		{
			return _allSettings.TrySetSetting(setting, value);
		}

		public SettingValue[] GetAllSettings()
		{
			return _allSettings.ToArray();
		}

		/// <summary>
		/// A fresh instance supplies the structure, and its collection is then updated from this
		/// one. Mark has to be copied separately because the collection does not hold it.
		/// </summary>
		public ProcessSettings Copy()
		{
			var settings = new ProcessSettings();
			settings._allSettings.UpdateFromSettings(_allSettings);
			settings._mark = _mark;
			return settings;
		}

		/// <summary>
		/// A null argument counts as different. Only the collection is compared, so two instances
		/// that differ only in Mark are reported as the same.
		/// </summary>
		public bool IsDifferent(ProcessSettings processSettings)
		{
			if (processSettings == null)
				return true;
			return !_allSettings.IsSameAs(processSettings._allSettings);
		}

		public DoubleSetting GraphYMinDefault => _graphYMinDefault;

		public DoubleSetting GraphYMaxDefault => _graphYMaxDefault;

		/// <summary>
		/// Builds a new array on each call, so changing the returned colors does not touch the
		/// settings.
		/// </summary>
		public Color[] LineColors
		{
			get
			{
				var colors = new Color[_lineColors.Length];
				for (var i = 0; i < _lineColors.Length; i++)
				{
					colors[i] = _lineColors[i].Value;
				}
				return colors;
			}
		}

		public string DefaultCOMPort
		{
			get { return _defaultCOMPort.Value; }
			set { _defaultCOMPort.Value = value; }
		}

		/// <summary>
		/// Returns at the first enabled input. An empty list gives false.
		/// </summary>
		public bool AtLeastOneInputEnabled
		{
			get
			{
				for (var i = 0; i < _enabledInputs.Size; i++)
				{
					if (_enabledInputs[i])
						return true;
				}
				return false;
			}
		}

		public BooleanListSetting EnabledInputs => _enabledInputs;

		public int GetDarkCount(MCUSettings mcuSettings)
		{
			// Ends the dark window 2 samples before the LED starts, also leaving room for the
			// filter length. With LedStart 50 and FilterAmount 0 the result is 47.
			return mcuSettings.LedStart - 2 - (_filterAmount.Value*2 + 1);
		}

		public int DarkStart
		{
			// Skips the first FilterAmount+1 samples, which the filter shift leaves unset or
			// zeroed.
			get { return _filterAmount.Value + 1;}
		}

		public ushort MaxHistory => _maxHistory.Value;

		public ushort Area1Start
		{
			get { return _area1Start.Value; }
			set { _area1Start.Value = value; }
		}

		public ushort Area2Start
		{
			get { return _area2Start.Value; }
			set { _area2Start.Value = value; }
		}

		public ushort Area2Stop
		{
			get { return _area2Stop.Value; }
			set { _area2Stop.Value = value; }
		}

		public ushort Averages
		{
			get { return _averages.Value; }
			set { _averages.Value = value; }
		}

		public ushort FilterAmount
		{
			get { return _filterAmount.Value; }
			set { _filterAmount.Value = value; }
		}

		public Time SampleInterval
		{
			get { return _sampleInterval.Value; }
			set { _sampleInterval.Value = value; }
		}

		public ushort TempFilterAmount
		{
			get { return _tempFilterAmount.Value; }
			set { _tempFilterAmount.Value = value; }
		}

		public string Mark
		{
			get { return _mark; }
			set { _mark = value; }
		}

		public bool AutoRecordOnStart
		{
			get { return _autoRecordOnStart.Value; }
			set { _autoRecordOnStart.Value = value; }
		}

		/// <summary>
		/// Force runs twice because fixing the device settings can break the host settings again.
		/// </summary>
		public bool ValidateSettings(MCUSettings mcuSettings, bool force)
		{
			if (force)
			{
				Force(mcuSettings);
				mcuSettings.ValidateSettings(true);
				// The second Force runs only if the recheck still fails after the device settings
				// were forced.
				if (!ValidateSettings(mcuSettings))
					Force(mcuSettings);
			}
			// Without force nothing is changed. Both the host check and the device check must
			// pass.
			return ValidateSettings(mcuSettings) && mcuSettings.ValidateSettings();
		}

		private void Force(MCUSettings mcuSettings)
		{
			if (mcuSettings != null)
			{
				// The device settings are settled first, because the minimum time and the bounds
				// below read WindowSize, NumOfSelectedInputs, Averages and LedStop from them.
				mcuSettings.ValidateSettings(true);

				// For example, WindowSize 500, 8 inputs and device averaging 1 give about 0.5324
				// s. With Averages 10 and an interval of 5 s, 5/10 = 0.5 is too short, so the
				// interval becomes ceil(53.24)/10 = 5.4 s, and 5.4/10 = 0.54 passes.
				var minTime = MCUProperties.MinTime(mcuSettings.WindowSize, mcuSettings.NumOfSelectedInputs,
					mcuSettings.Averages);
				// Each host average needs one device sample, so the interval must allow Averages
				// sample times. It is rounded up to 0.1 s: a need of 0.73 s becomes 0.8 s.
				if (minTime >= SampleInterval / Averages)
					SampleInterval = Time.FromSeconds(Math.Ceiling((Averages*minTime).TotalSeconds*10)/10);
				// Keeps Area2Stop inside the device window, so the last area index is at most
				// WindowSize - 1.
				if (_area2Stop.Value >= mcuSettings.WindowSize)
					_area2Stop.Value = (ushort) (mcuSettings.WindowSize - 1);
				// Area1 must start after the LED turns off.
				if (_area1Start.Value <= mcuSettings.LedStop)
					_area1Start.Value = (ushort) (mcuSettings.LedStop + 1);
			}
			// These run last and in this order so the final values satisfy Area1Start < Area2Start
			// < Area2Stop.
			if (_area1Start.Value >= _area2Start.Value)
				_area1Start.Value = (ushort)(_area2Start.Value - 1);
			if (_area2Start.Value >= _area2Stop.Value)
				_area2Start.Value = (ushort) (_area2Stop.Value - 1);
		}

		/// <summary>
		/// Applies the same conditions Force corrects, but only reports and changes nothing. With a
		/// null mcuSettings, only the ordering of the three areas is checked.
		/// </summary>
		public bool ValidateSettings(MCUSettings mcuSettings)
		{
			if (mcuSettings != null)
			{
				var minTime = MCUProperties.MinTime(mcuSettings.WindowSize, mcuSettings.NumOfSelectedInputs,
					mcuSettings.Averages);
				// The per-average share of the interval must exceed the estimated device sample
				// time. With the default 5 s and Averages 1, 5 s against about 0.53 s passes.
				if (minTime >= SampleInterval / Averages)
					return false;
				if (_area2Stop.Value >= mcuSettings.WindowSize)
					return false;
				if (_area1Start.Value <= mcuSettings.LedStop)
					return false;
			}
			// Both comparisons are strict, so equal start and stop values fail and each area must
			// span at least one sample.
			if (_area1Start.Value >= _area2Start.Value)
				return false;
			if (_area2Start.Value >= _area2Stop.Value)
				return false;
			return true;
		}
	}
}
