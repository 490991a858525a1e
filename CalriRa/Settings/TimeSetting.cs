using System.Globalization;
using CalriRa.TellaTro;
using CalriRa.TellaTro.Units;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a time setting, which checks for limiting.
    /// </summary>
    public class TimeSetting : SettingValue
    {
        private Time _minValue;
        private Time _maxValue;
        private Time _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// TimeSetting constructor with limit checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="value">TimeSetting value.</param>
        /// <param name="minValue">TimeSetting minimum value.</param>
        /// <param name="maxValue">TimeSetting maximum value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public TimeSetting(string name, string comment, Time value, Time minValue, Time maxValue, bool shouldSave = true) : base(name, comment)
        {
            // As with the other limited settings, the constructor does not limit the value.
            _value = value;
            _minValue = minValue;
            _maxValue = maxValue;
            _shouldSave = shouldSave;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public Time Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The constructor stores its value as given; this setter and TryParse limit it.
                _value = Limit(value);
            }
        }

        /// <summary>
        /// Returns minimum value.
        /// </summary>
        public Time MinValue
        {
            get
            {
                return _minValue;
            }
        }

        /// <summary>
        /// Returns maximum value.
        /// </summary>
        public Time MaxValue
        {
            get
            {
                return _maxValue;
            }
        }

        /// <summary>
        /// Limits a value by returning MinValue or MaxValue if below/above limits. Otherwise returns the value.
        /// </summary>
        /// <param name="value">Value to limit.</param>
        /// <returns>Limited value.</returns>
        public Time Limit(Time value)
        {
            // Relies on Time supporting the comparison used by MathChecks.Limit.
            return MathChecks.Limit(value, _minValue, _maxValue);
        }

        /// <summary>
        /// Attempts to parse the time settting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The numeric value in seconds as a string.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            double result;
            // The text is read as seconds and parsed in the invariant culture. The value is
            // limited, so a file cannot set a time outside MinValue..MaxValue.
            if (double.TryParse(valueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) //value of seconds, always in seconds
            {
                // Example: the text "2.5" becomes Time.FromSeconds(2.5).
                _value = Limit(Time.FromSeconds(result));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests if the settings are the same.
        /// </summary>
        /// <param name="setting">Setting to compare.</param>
        /// <returns>True if settings are same and false otherwise.</returns>
        public override bool IsSameAs(SettingValue setting)
        {
            TimeSetting testSetting = setting as TimeSetting;
            if (testSetting == null)
            {
                return false;
            }
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the value of the TimeSetting as a string in seconds.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // Written in seconds, the same unit TryParse reads back.
                return _value.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the min value as a string in seconds.
        /// </summary>
        public override string MinValueAsString
        {
            get
            {
                return _minValue.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the max value as a string in seconds.
        /// </summary>
        public override string MaxValueAsString
        {
            get
            {
                return _maxValue.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns true (has min and max values).
        /// </summary>
        public override bool HasMinMaxValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if saves are allowed, false otherwise.
        /// </summary>
        public override bool ShouldSave
        {
            get
            {
                return _shouldSave;
            }
        }
    }
}
