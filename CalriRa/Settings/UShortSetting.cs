using CalriRa.TellaTro;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a ushort setting, which checks for limiting.
    /// </summary>
    internal class UShortSetting : SettingValue
    {
        private readonly ushort _minValue;
        private readonly ushort _maxValue;
        private ushort _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// UShortSetting constructor with limit checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="value">UShortSetting value.</param>
        /// <param name="minValue">UShortSetting minimum value.</param>
        /// <param name="maxValue">UShortSetting maximum value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public UShortSetting(string name, string comment, ushort value, ushort minValue, ushort maxValue, bool shouldSave = true) : base(name, comment)
        {
            // The constructor value is stored without limiting, so a default outside the range is
            // kept as given.
            _value = value;
            _minValue = minValue;
            _maxValue = maxValue;
            _shouldSave = shouldSave;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public ushort Value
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
        public ushort MinValue
        {
            get
            {
                return _minValue;
            }
        }

        /// <summary>
        /// Returns maximum value.
        /// </summary>
        public ushort MaxValue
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
        public ushort Limit(ushort value)
        {
            return MathChecks.Limit(value, _minValue, _maxValue);
        }

        /// <summary>
        /// Attempts to parse the value settting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The unsigned integer value as a string.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            ushort result;
            // Accepts 0 to 65535 only. A negative or larger number fails rather than wrapping, and
            // the value is limited to MinValue..MaxValue.
            if (ushort.TryParse(valueAsString, out result))
            {
                _value = Limit(result);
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
            UShortSetting testSetting = setting as UShortSetting;
            if (testSetting == null)
            {
                return false;
            }
            // Only the value is compared; the limits and ShouldSave are ignored.
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the value of the UShortSetting as a string.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                return _value.ToString();
            }
        }

        /// <summary>
        /// Returns the min value as a string.
        /// </summary>
        public override string MinValueAsString
        {
            get
            {
                return _minValue.ToString();
            }
        }

        /// <summary>
        /// Returns the max value as a string.
        /// </summary>
        public override string MaxValueAsString
        {
            get
            {
                return _maxValue.ToString();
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
