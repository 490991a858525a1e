using System;
using System.Text;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a list of boolean values (true or false), which does not check for limiting.
    /// </summary>
    public class BooleanListSetting : SettingValue
    {
        /// <summary>
        /// The fixed length of the list. Every assignment of _values builds an array of exactly
        /// this length, so the indexer and IsSameAs can rely on it.
        /// </summary>
        private readonly int _size;
        private bool[] _values;
        private readonly bool _shouldSave;

        /// <summary>
        /// BooleanListSetting constructor. No limit-checking on the value.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        /// <param name="size">Size of boolean array.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="shouldSave">True if OK to save, false if setting should not be saved.</param>
        public BooleanListSetting(string name, string comment, int size, bool defaultValue, bool shouldSave = true) : base(name, comment)
        {
            _size = size;
            _shouldSave = shouldSave;
            _values = new bool[size];
            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = defaultValue;
            }
        }

        /// <summary>
        /// BooleanListSetting Size.
        /// </summary>
        public int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Set values.
        /// </summary>
        /// <param name="values">New boolean values.</param>
        public void SetValues(bool[] values)
        {
            // Values not given stay false. A null argument therefore clears every entry, and a
            // shorter input resets the remaining tail to false.
            _values = new bool[_size];

            if (values == null)
            {
                return;
            }

            // Extra input is dropped, so an input longer than Size is truncated without an error.
            for (int i = 0; i < values.Length && i < _values.Length; i++)
            {
                _values[i] = values[i];
            }
        }

        /// <summary>
        /// Indexer for the array.
        /// </summary>
        /// <param name="index">Zero-based.</param>
        /// <returns>Returns the boolean value at index.</returns>
        public bool this[int index]
        {
            get
            {
                // The index is not checked here; a value outside 0..Size-1 throws from the array.
                return _values[index];
            }
            set
            {
                _values[index] = value;
            }
        }

        /// <summary>
        /// Returns a copy of the array with the current values.
        /// </summary>
        /// <returns>Array copy.</returns>
        public bool[] ToArray()
        {
            bool[] retVal = new bool[_values.Length];
            _values.CopyTo(retVal, 0);
            return retVal;
        }

        /// <summary>
        /// Attempts to parse the boolean list setting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The list of 'T' or 'F' indicating the boolean values.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public override bool TryParse(string valueAsString)
        {
            // valueAsString like: TTTTTFFFF

            if (String.IsNullOrEmpty(valueAsString))
            {
                // An empty value is rejected and the current values are kept, unlike a short
                // string, which is accepted.
                return false;
            }

            valueAsString = valueAsString.Trim();
            bool[] newValues = new bool[_size];
            // Every character other than 'T' or 't' counts as false, so a malformed string is
            // still accepted. Example with size 4: "TxT" gives T,F,T,F.
            for (int i = 0; i < valueAsString.Length && i < newValues.Length; i++)
            {
                char c = valueAsString[i];
                if (c == 'T' || c == 't')
                {
                    newValues[i] = true;
                }
            }
            // The whole array is replaced only after parsing, so the old values stay intact until
            // the new array is complete.
            _values = newValues;
            return true;
        }

        /// <summary>
        /// Tests if the settings are the same.
        /// </summary>
        /// <param name="setting">Setting to compare.</param>
        /// <returns>True if settings are same and false otherwise.</returns>
        public override bool IsSameAs(SettingValue setting)
        {
            BooleanListSetting testSetting = setting as BooleanListSetting;
            if (testSetting == null)
            {
                return false;
            }
            if (testSetting.Size != _size)
            {
                return false;
            }
            // Safe to index both arrays because the sizes were checked equal above and each
            // _values always has length _size.
            for (int i = 0; i < testSetting._values.Length; i++)
            {
                if (testSetting._values[i] != _values[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a list of 'F' or 'T' indicating the boolean values as a string.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // The output always has Size characters, one per entry, and TryParse reads the
                // same form back.
                StringBuilder sb = new StringBuilder(_values.Length);
                for (int i = 0; i < _values.Length; i++)
                {
                    if (_values[i])
                    {
                        sb.Append("T");
                    }
                    else
                    {
                        sb.Append("F");
                    }
                }
                return sb.ToString();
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
