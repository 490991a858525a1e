using System.Windows.Media;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a color setting.
    /// </summary>
    public class ColorSetting : SettingValue
    {
        private Color _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// ColorSetting constructor. No limit-checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="value">Color as value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public ColorSetting(string name, string comment, Color value, bool shouldSave = true) : base(name, comment)
        {
            _value = value;
            _shouldSave = shouldSave;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public Color Value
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
        /// Attempts to parse the color setting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">A valid color string.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            try
            {
                // ConvertFromString accepts named colours and hex forms. Errors, including null
                // input, are caught below so a bad value reports false and keeps the old colour.
                object val = ColorConverter.ConvertFromString(valueAsString);
                // The type test guards the cast, so an unexpected result type leaves the value
                // unchanged.
                if (val is Color)
                {
                    _value = (Color)val;
                    return true;
                }
            }
            catch
            {
                //Ignore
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
            ColorSetting testSetting = setting as ColorSetting;
            if (testSetting == null)
            {
                return false;
            }
            // Colour comparison includes the alpha channel as well as red, green and blue.
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the color as a string.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // Color.ToString gives a form that ColorConverter parses back, so saving and
                // loading keep the same colour.
                return _value.ToString();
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
