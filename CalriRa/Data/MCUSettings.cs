/*
 * Holds the settings sent to the device: which of 8 inputs are on, the averaging count, the window
 * size and the LED on and off times, each kept in a SettingsCollection that handles setting by
 * name, comparing and copying. It also keeps the averages and inputs the device reports back, in
 * two fixed arrays of 8. ToArray clamps the LED times into the window and then encodes the
 * settings as a packet framed by 'S' and a newline.
 */
using System;
using CalriRa.Settings;

namespace CalriRa.Data
{
	public class MCUSettings
	{
		/// <summary>
		/// Eight entries each; SetActualAverages and SetActualInputs copy into them, so a longer
		/// source array throws and a shorter one leaves the remaining entries unchanged.
		/// </summary>
		private readonly bool[] _actualInputs;
		private readonly ushort[] _actualAverages;

		public static readonly string SettingsDescription = "Below are settings for how the Lifetime Reader device functions before the " +
		                                                    "data from it is sent to the computer for further processing.";

		private readonly BooleanListSetting _selectedInputs;
		private readonly SettingsCollection _allSettings;
		private readonly UShortSetting _averages;
		private readonly UShortSetting _windowSize;
		private readonly UShortSetting _ledStart;
		private readonly UShortSetting _ledStop;

		public MCUSettings()
		{
			_actualAverages = new ushort[8];
			_actualInputs = new bool[8];
			_selectedInputs = new BooleanListSetting("SelectedInputs",
				"A list of \"T\" and \"F\" denoting whether the input is enabled or not. Input 1 is the first character, input 2 is the second, and so on.",
				8, true, false);
			_averages = new UShortSetting("MCUAverages",
				"The number of samples to be done and averaged on the MCU before being sent to the computer.", 1, 1,
				ushort.MaxValue - 535);
			_windowSize = new UShortSetting("WindowSize",
				"The size of each sampled time in microseconds.", 500, 100, 1000);
			_ledStart = new UShortSetting("LEDStart",
				"The time the LED is turned on in microseconds.", 50, 10, 200);
			_ledStop = new UShortSetting("LEDStop",
				"The time the LED is turned off in microseconds.", 100, 11, 1000);
			_allSettings = new SettingsCollection
			{
				_selectedInputs,
				_averages,
				_windowSize,
				_ledStart,
				_ledStop
			};
		}

		public bool TrySetSetting(string setting, string value)
		{
			return _allSettings.TrySetSetting(setting, value);
		}

		public SettingValue[] GetAllSettings()
		{
			return _allSettings.ToArray();
		}

		public void SetActualAverages(ushort[] values)
		{
			values.CopyTo(_actualAverages, 0);
		}

		public void SetActualInputs(bool[] values)
		{
			values.CopyTo(_actualInputs, 0);
		}

		/// <summary>
		/// Returns the stored array itself, so a caller's changes alter these settings.
		/// </summary>
		public ushort[] ActualAverages => _actualAverages;

		public bool[] ActualInputs => _actualInputs;

		public bool IsDifferent(MCUSettings settings)
		{
			if (settings == null)
				return true;
			// Compares only the five configurable settings, not the reported actual arrays.
			return !_allSettings.IsSameAs(settings._allSettings);
		}

		public MCUSettings Copy()
		{
			// The copy gets its own setting objects and its own actual arrays, filled from this
			// instance.
			var settings = new MCUSettings();
			settings._allSettings.UpdateFromSettings(_allSettings);
			settings.SetActualAverages(_actualAverages);
			settings.SetActualInputs(_actualInputs);
			return settings;
		}

		public byte[] ToArray()
		{
			// Forced so the LED times are clamped into range before they are encoded.
			ValidateSettings(true);

			var packet = new HexEncoder(26);
			packet.AddRaw((byte)'S');
			for (var i = 0; i < _selectedInputs.Size; i++)
			{
				packet.Add(_selectedInputs[i]);
			}
			packet.Add(Averages);
			packet.Add(WindowSize);
			packet.Add(LedStart);
			packet.Add(LedStop);
			packet.AddRaw((byte)'\n');

			return packet.ToArray(false);
		}

		public ushort Averages
		{
			get { return _averages.Value; }
			set { _averages.Value = value; }
		}

		public ushort WindowSize
		{
			get { return _windowSize.Value; }
			set { _windowSize.Value = value; }
		}

		public ushort LedStart
		{
			get { return _ledStart.Value; }
			set { _ledStart.Value = value; }
		}

		public ushort LedStop
		{
			get { return _ledStop.Value; }
			set { _ledStop.Value = value; }
		}

		public bool ValidateSettings(bool force)
		{
			if (force)
			{
				// Clamps in order: start, then stop, then start again below stop. With window 100,
				// start 150 and stop 200 this gives start 50 and stop 51.
				if (_ledStart.Value > _windowSize.Value)
					_ledStart.Value = (ushort)(_windowSize.Value - 50);
				if (_ledStop.Value > _windowSize.Value)
					_ledStop.Value = (ushort)(_ledStart.Value + 1);
				if (_ledStart.Value >= _ledStop.Value)
					_ledStart.Value = (ushort)(_ledStop.Value - 1);
				return ValidateSettings();
			}
			return ValidateSettings();
		}

		public bool ValidateSettings()
		{
			if (_ledStart.Value > _windowSize.Value)
				return false;
			if (_ledStop.Value > _windowSize.Value)
				return false;
			if (_ledStart.Value >= _ledStop.Value)
				return false;
			return true;
		}

		public BooleanListSetting SelectedInputs => _selectedInputs;

		public int NumOfSelectedInputs
		{
			get
			{
				var count = 0;
				for (var i = 0; i < _selectedInputs.Size; i++)
				{
					if (_selectedInputs[i])
						count += 1;
				}
				return count;
			}
		}
	}
}
