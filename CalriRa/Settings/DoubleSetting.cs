using System.Globalization;
using CalriRa.TellaTro;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a double setting, which checks for limiting.
    /// </summary>
    public class DoubleSetting : SettingValue
    {
        private readonly double _minValue;
        private readonly double _maxValue;
        private double _value;
        private readonly bool _shouldSave;

        /// <summary>
        /// DoubleSetting constructor with limit checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="value">DoubleSetting value.</param>
        /// <param name="minValue">DoubleSetting minimum value.</param>
        /// <param name="maxValue">DoubleSetting maximum value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public DoubleSetting(string name, string comment, double value, double minValue, double maxValue, bool shouldSave = true) : base(name, comment)
        {
            // The constructor value is stored without limiting, so a default outside min..max is
            // kept as given.
            _value = value;
            _minValue = minValue;
            _maxValue = maxValue;
            _shouldSave = shouldSave;
        }

        /// <summary>
        /// Set value.
        /// </summary>
        public double Value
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
        public double MinValue
        {
            get
            {
                return _minValue;
            }
        }

        /// <summary>
        /// Returns maximum value.
        /// </summary>
        public double MaxValue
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
        public double Limit(double value)
        {
            return MathChecks.Limit(value, _minValue, _maxValue);
        }

        /// <summary>
        /// Attempts to parse the double settting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The numeric value as a string.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            double result;
            // Parsing and the ToString calls below use the invariant culture, so a file reads the
            // same under any decimal separator.
            if (double.TryParse(valueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                // A value loaded from a file is limited to MinValue..MaxValue.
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
            DoubleSetting testSetting = setting as DoubleSetting;
            if (testSetting == null)
            {
                return false;
            }
            // Exact floating-point equality; values that differ only by rounding count as
            // different.
            if (testSetting._value != _value)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the value of the DoubleSetting as a string.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                return _value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the min value as a string.
        /// </summary>
        public override string MinValueAsString
        {
            get
            {
                return _minValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the max value as a string.
        /// </summary>
        public override string MaxValueAsString
        {
            get
            {
                return _maxValue.ToString(CultureInfo.InvariantCulture);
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
