/*
 * Checks how settings text is read, applied and written: config pairs fed one by one into device
 * settings, clamping of limited values, culture-independent number text, boolean lists and copy
 * comparison.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalriRa.Data;
using CalriRa.Settings;
using CalriRa.TellaTro.Units;
using Xunit;

namespace CalriRa.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ConfFileSetsDeviceSettingsAndSavesBack()
        {
            // Comments, a blank line, padding around key and value, a commented-out 99 and an
            // unknown key; only the unknown key is refused, so 99 never applies.
            var cfg = KeyValueCfg.FromString(
                "# Device settings\n" +
                "\n" +
                "  WindowSize = 800\n" +
                "# LEDStart=99\n" +
                "LEDStart=60\n" +
                "SelectedInputs = FTFFFFFF\n" +
                "NoSuchSetting = 1\n");

            // Applied pair by pair, as SettingsFile.LoadCfgFile applies them.
            var mcu = new MCUSettings();
            var refused = new List<string>();
            foreach (var pair in cfg.GetAll())
            {
                if (!mcu.TrySetSetting(pair.Key, pair.Value))
                {
                    refused.Add(pair.Key);
                }
            }

            Assert.Equal(new[] { "NoSuchSetting" }, refused);
            Assert.Equal(800, mcu.WindowSize);
            Assert.Equal(60, mcu.LedStart);
            // F and T map by position to false and true, so only the second input is on.
            Assert.Equal(new[] { false, true, false, false, false, false, false, false }, mcu.SelectedInputs.ToArray());

            // Saving and reloading must give the same pairs; finally removes the file even on
            // failure.
            var path = Path.GetTempFileName();
            try
            {
                cfg.SaveToFile(path);
                Assert.Equal(cfg.GetAll(), KeyValueCfg.FromFile(path).GetAll());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LimitedSettingsClampValuesSetOrParsed()
        {
            var mcu = new MCUSettings();
            // Clamped on set and on parse: 5000 becomes 1000 and 50 becomes 100, while -1 makes
            // TrySetSetting return false.
            mcu.WindowSize = 5000;
            Assert.Equal(1000, mcu.WindowSize);
            Assert.True(mcu.TrySetSetting("WindowSize", "50"));
            Assert.Equal(100, mcu.WindowSize);
            Assert.False(mcu.TrySetSetting("WindowSize", "-1"));

            // With bounds -1 to 1, assigning or parsing 5 gives 1, and the parse still reports
            // success.
            var gain = new DoubleSetting("Gain", "", 0, -1, 1);
            gain.Value = 5;
            Assert.Equal(1, gain.Value);
            Assert.True(gain.TryParse("5"));
            Assert.Equal(1, gain.Value);

            // 0.01 s rises to the 0.1 s floor, and a parsed 7200 is read as seconds and capped at
            // 3600.
            var interval = new TimeSetting("Interval", "", Time.FromSeconds(5), Time.FromSeconds(0.1), Time.FromHours(1));
            interval.Value = Time.FromSeconds(0.01);
            Assert.Equal(0.1, interval.Value.TotalSeconds);
            Assert.True(interval.TryParse("7200"));
            Assert.Equal(3600, interval.Value.TotalSeconds);

            // A file reads and writes the same under a culture with a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so a dot parsing and printing back unchanged
            // shows the text ignores the current culture.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.True(gain.TryParse("0.5"));
                Assert.Equal("0.5", gain.ValueAsString);
                Assert.True(interval.TryParse("2.5"));
                Assert.Equal("2.5", interval.ValueAsString);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BooleanListReadsTAsTrueAndRefusesEmpty()
        {
            var inputs = new BooleanListSetting("Inputs", "", 4, false);
            // Three characters for four entries: T is true, x is false and the missing fourth is
            // false.
            Assert.True(inputs.TryParse("TxT"));
            Assert.Equal("TFTF", inputs.ValueAsString);
            Assert.False(inputs.TryParse(""));
            Assert.Equal("TFTF", inputs.ValueAsString);
        }

        [Fact]
        public void CopyOfDeviceSettingsDiffersOnlyWhenChanged()
        {
            var mcu = new MCUSettings();
            // Changing the copy's list makes it differ, so the list is not shared; null counts as
            // different.
            var copy = mcu.Copy();
            Assert.False(copy.IsDifferent(mcu));
            copy.SelectedInputs[7] = false;
            Assert.True(copy.IsDifferent(mcu));
            Assert.True(mcu.IsDifferent(null));
        }
    }
}
