namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a boolean setting (true or false), which does not check for limiting.
    /// </summary>
    public class BooleanSetting : SettingValue
    {
        private bool _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// BooleanSetting constructor. No limit-checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="defaultValue">Default boolean value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public BooleanSetting(string name, string comment, bool defaultValue, bool shouldSave = true) : base(name, comment)
        {
            _shouldSave = shouldSave;
            _value = defaultValue;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public bool Value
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
        /// Attempts to parse the boolean setting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The 'T' or 'F' letter indicating the value.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            // valueAsString is 'T' or 'F'

            if (string.IsNullOrEmpty(valueAsString))
            {
                // An empty or null value leaves the current value unchanged and reports failure.
                return false;
            }

            // Trimming and upper-casing accept " t " as true. Any other text, including "true", is
            // rejected.
            valueAsString = valueAsString.Trim().ToUpper();

            if (valueAsString == "T")
            {
                _value = true;
                return true;
            }
            else if (valueAsString == "F")
            {
                _value = false;
                return true;
            }
            // The value is left unchanged when the text is neither T nor F.
            return false;
        }

        /// <summary>
        /// Tests if the settings are the same.
        /// </summary>
        /// <param name="setting">Setting to compare.</param>
        /// <returns>True if settings are same and false otherwise.</returns>
        public override bool IsSameAs(SettingValue setting)
        {
            BooleanSetting testSetting = setting as BooleanSetting;
            if (testSetting == null)
            {
                return false;
            }
            // Only the value is compared; names, comments and ShouldSave do not affect equality.
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 'F' or 'T' indicating the boolean value as a string.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // Writes the same single letter that TryParse accepts, so a saved value loads back
                // unchanged.
                if (_value == true)
                {
                    return "T";
                }
                else
                {
                    return "F";
                }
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
