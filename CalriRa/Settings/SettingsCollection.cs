using System.Collections;
using System.Collections.Generic;

namespace CalriRa.Settings
{
    /// <summary>
    /// Represents a list of <see cref="SettingValue"/>.
    /// </summary>
    public class SettingsCollection : IEnumerable<SettingValue>
    {
        private readonly List<SettingValue> _allSettings;
        private readonly SortedList<string, SettingValue> _sortedSettings;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SettingsCollection()
        {
            _allSettings = new List<SettingValue>();
            _sortedSettings = new SortedList<string, SettingValue>();
        }

        /// <summary>
        /// Adds a SettingValue to this collection.
        /// </summary>
        /// <param name="value">SettingValue to add.</param>
        public void Add(SettingValue value)
        {
            _allSettings.Add(value);
            // SortedList throws on a duplicate name, but the list insert above has already
            // happened, so a failed add leaves the two collections out of step.
            _sortedSettings.Add(value.Name, value);
        }

        /// <summary>
        /// Returns number of settings in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _allSettings.Count;
            }
        }

        /// <summary>
        /// Returns this collection converted to an array.
        /// </summary>
        /// <returns>SettingValue array.</returns>
        public SettingValue[] ToArray()
        {
            return _allSettings.ToArray();
        }

        /// <summary>
        /// Tests if all setings are the same with another collection.
        /// </summary>
        /// <param name="settingsCollection">Collection to compare settings with.</param>
        /// <returns>True if collections are the same and false otherwise.</returns>
        public bool IsSameAs(SettingsCollection settingsCollection)
        {
            // With equal counts, a setting missing from the other collection fails the comparison.
            if (settingsCollection.Count != Count)
            {
                return false;
            }
            foreach (SettingValue sv in _allSettings)
            {
                SettingValue otherSetting = null;
                if (settingsCollection.TryGetValue(sv.Name, out otherSetting))
                {
                    // Each setting's own IsSameAs also checks that the types match, so settings
                    // with the same name but different types compare as different.
                    if (!sv.IsSameAs(otherSetting))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates all matching settings in this collection.
        /// </summary>
        /// <param name="settingsCollection">Collection to update this collection with.</param>
        public void UpdateFromSettings(SettingsCollection settingsCollection)
        {
            // Settings are copied by text. Names that do not exist here, or values that fail to
            // parse, are skipped without an error.
            foreach (SettingValue sv in settingsCollection)
            {
                TrySetSetting(sv.Name, sv.ValueAsString);
            }
        }

        /// <summary>
        /// Attempts to update a value as string to a specific setting.
        /// </summary>
        /// <param name="setting">Setting to update.</param>
        /// <param name="value">New value to set.</param>
        /// <returns>True if the setting was updated and false otherwise.</returns>
        public bool TrySetSetting(string setting, string value)
        {
            SettingValue foundSetting;
            // Short-circuit: TryParse runs only when a setting with that name exists.
            return TryGetValue(setting, out foundSetting) && foundSetting.TryParse(value);
        }

        /// <summary>
        /// Attempts to retrieve a setting wiht a specific name.
        /// </summary>
        /// <param name="name">Setting name to retrieve.</param>
        /// <param name="value">Output value of the found setting value.</param>
        /// <returns>True if the setting was found and false otherwise.</returns>
        public bool TryGetValue(string name, out SettingValue value)
        {
            // Lookup is by exact, case-sensitive name. A null name throws from SortedList.
            return _sortedSettings.TryGetValue(name, out value);
        }

        /// <summary>
        /// Check if the collection contains a setting.
        /// </summary>
        /// <param name="value">Setting.</param>
        /// <returns>True if found and false otherwise.</returns>
        public bool Contains(SettingValue value)
        {
            return _sortedSettings.ContainsKey(value.Name);
        }

        /// <summary>
        /// Returns an enumerator for all settings in the collection.
        /// </summary>
        /// <returns>SettingValue enumerator.</returns>
        public IEnumerator<SettingValue> GetEnumerator()
        {
            // Enumeration follows the order settings were added, not the sorted order by name.
            return _allSettings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _allSettings.GetEnumerator();
        }
    }
}
