namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a string setting, which doesn't check for limiting.
    /// </summary>
    internal class StringSetting : SettingValue
    {
        private string _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// StringSetting constructor. No limit-checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="value">String value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public StringSetting(string name, string comment, string value, bool shouldSave = true) : base(name, comment)
        {
            _value = value;
            _shouldSave = shouldSave;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Attempts to parse the string setting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The string value.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            // Every input is accepted, including null and an empty string.
            _value = valueAsString;
            return true;
        }

        /// <summary>
        /// Tests if the settings are the same.
        /// </summary>
        /// <param name="setting">Setting to compare.</param>
        /// <returns>True if settings are same and false otherwise.</returns>
        public override bool IsSameAs(SettingValue setting)
        {
            StringSetting testSetting = setting as StringSetting;
            if (testSetting == null)
            {
                return false;
            }
            // Compares text by ordinal value, so the comparison is case-sensitive.
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // May be null, which would throw when the line is formatted as Key=Value.
                return _value;
            }
        }

        /// <summary>
        /// Returns empty string (no min value).
        /// </summary>
        public override string MinValueAsString
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Returns empty string (no max value).
        /// </summary>
        public override string MaxValueAsString
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false (no min or max value).
        /// </summary>
        public override bool HasMinMaxValue
        {
            get
            {
                return false;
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
