using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalriRa.Settings
{
    /// <summary>
    /// A configuration file made of key value pairs.
    /// </summary>
    public class KeyValueCfg
    {
        private readonly List<string> _lines;

        private KeyValueCfg()
        {
            // All lines are kept, comments and blank lines included, so a saved file keeps its
            // layout.
            _lines = new List<string>();
        }

        /// <summary>
        /// Gets a KeyValueCfg from a file.
        /// </summary>
        /// <param name="fileName">File name and path to parse.</param>
        /// <returns>A KeyValueCfg object or null if the file didn't exist in the path.</returns>
        public static KeyValueCfg FromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // A missing file gives null rather than an empty configuration, so callers can
                // tell the two cases apart.
                return null;
            }
            return FromString(File.ReadAllLines(fileName));
        }

        /// <summary>
        /// Gets a KeyValueCfg from a string.
        /// </summary>
        /// <param name="dataString">String to parse.</param>
        /// <returns>A KeyValueCfg object or null if the string was empty or null.</returns>
        public static KeyValueCfg FromString(string dataString)
        {
            if (string.IsNullOrEmpty(dataString))
            {
                return null;
            }
            // Splitting on both characters turns every CRLF into an extra empty line. That is
            // harmless, because empty lines hold no key.
            return FromString(dataString.Split(new char[] { '\r', '\n' })); //check for carriage return as well (windows new line)
        }

        /// <summary>
        /// Gets a KeyValueCfg from an array of strings.
        /// </summary>
        /// <param name="dataString">Array of strings to parse.</param>
        /// <returns>A KeyValueCfg object or null if the string was empty or null.</returns>
        public static KeyValueCfg FromString(string[] dataString)
        {
            if (dataString == null)
            {
                return null;
            }
            KeyValueCfg cfg = new KeyValueCfg();
            for (int i = 0; i < dataString.Length; i++)
            {
                if (dataString[i] != null)
                {
                    // Lines are trimmed on load, so indented comments are still recognised by the
                    // leading '#'.
                    cfg._lines.Add(dataString[i].Trim());
                }
            }
            return cfg;
        }

        /// <summary>
        /// Attempts to get a value from a key.
        /// </summary>
        /// <param name="key">Key to find.</param>
        /// <param name="value">Output value for key.</param>
        /// <returns>True if the key was found and false otherwise.</returns>
        public bool TryGet(string key, out string value)
        {
            // A key that is present but has an empty value yields null here, so it reads as not
            // found.
            value = this[key];
            return value != null;
        }

        /// <summary>
        /// Key value pair indexer.
        /// </summary>
        /// <param name="key">Key to set or get.</param>
        /// <returns>Returns the value for the key or null if the key wasn't found.</returns>
        public string this[string key]
        {
            get
            {
                // The first match wins; later duplicate keys are ignored when reading.
                for (int i = 0; i < _lines.Count; i++)
                {
                    //find match
                    KeyValuePair<string, string> pair = GetValues(_lines[i]);
                    if (pair.Key == key)
                    {
                        return pair.Value;
                    }
                }
                return null;
            }
            set
            {
                bool found = false;
                for (int i = 0; i < _lines.Count; i++)
                {
                    KeyValuePair<string, string> pair = GetValues(_lines[i]);
                    if (pair.Key == key)
                    {
                        // The line is rewritten in its normalised form, and only the first match
                        // is changed.
                        _lines[i] = Format(pair.Key, value);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // New keys are appended at the end, after any comments.
                    _lines.Add(Format(key, value));
                }
            }
        }

        /// <summary>
        /// Returns the number of lines contained in this object.
        /// </summary>
        public int Count
        {
            get
            {
                return _lines.Count;
            }
        }

        /// <summary>
        /// Returns all registered keys in the collection.
        /// </summary>
        /// <returns>Array of keys or an empty array if no keys were found.</returns>
        public string[] GetKeys()
        {
            List<string> keys = new List<string>();
            for (int i = 0; i < _lines.Count; i++)
            {
                KeyValuePair<string, string> pair = GetValues(_lines[i]);
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    keys.Add(pair.Key);
                }
            }
            return keys.ToArray();
        }

        /// <summary>
        /// Gets all values (key value pairs) stored in this object.
        /// </summary>
        /// <returns>Array with keyvalue pairs or an empty array if empty.</returns>
        public KeyValuePair<string, string>[] GetAll()
        {
            List<KeyValuePair<string, string>> retVal = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < _lines.Count; i++)
            {
                KeyValuePair<string, string> pair = GetValues(_lines[i]);
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    retVal.Add(pair);
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Formats a Key=Value string.
        /// </summary>
        /// <param name="key">Key to format.</param>
        /// <param name="value">Value to format.</param>
        /// <returns>String formatted like Key=Value</returns>
        private static string Format(string key, string value)
        {
            // A null value throws here through Trim.
            return (key + "=" + value.Trim()).Trim();
        }

        /// <summary>
        /// gets a KeyValuePair from setting data, like Key=Value, trims key and value.
        /// </summary>
        /// <param name="data">Data with Key=Value.</param>
        /// <returns>A KeyValuePair struct.</returns>
        private static KeyValuePair<string, string> GetValues(string data)
        {
            // Only a leading '#' marks a comment, and lines are already trimmed. A '#' later in a
            // line is part of the value.
            if (data.StartsWith("#"))
            {
                return default(KeyValuePair<string, string>);
            }
            string setting = null;
            string value = null;
            // Empty pieces between '=' signs are skipped. Example: "A = = 5" gives key A and value
            // 5.
            string[] settings = data.Split(new char[] { '=' });
            for (int i = 0; i < settings.Length; i++)
            {
                string actualSetting = settings[i].Trim();
                if (actualSetting.Length > 0)
                {
                    if (setting == null)
                    {
                        setting = actualSetting;
                    }
                    else
                    {
                        // The value runs from the first non-empty piece after the key to the end
                        // of the line, so "A=x=y" yields value x=y.
                        value = string.Join("=", settings, i, settings.Length - i).Trim();
                        break;
                    }
                }
            }
            // A blank line or a comment line yields a null key, which GetKeys and GetAll filter
            // out.
            return new KeyValuePair<string, string>(setting, value);
        }

        /// <summary>
        /// Saves this object to a configuration file.
        /// </summary>
        /// <param name="fileName">File name to save configuration file as.</param>
        public void SaveToFile(string fileName)
        {
            File.WriteAllLines(fileName, _lines.ToArray());
        }

        /// <summary>
        /// Returns the representation of the object, exactly how it's saved to a configuration file.
        /// </summary>
        /// <returns>String representation of the configuration file.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lines.Count; i++)
            {
                // AppendLine uses the platform newline, matching what WriteAllLines writes.
                sb.AppendLine(_lines[i]);
            }
            return sb.ToString();
        }
    }
}
