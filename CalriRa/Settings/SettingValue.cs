namespace CalriRa.Settings
{
    /// <summary>
    /// A base class for a setting.
    /// </summary>
    public abstract class SettingValue
    {
        private readonly string _name;
        private readonly string _comment;

        /// <summary>
        /// Base constructor for any setting.
        /// </summary>
        /// <param name="name">Name of setting.</param>
        /// <param name="comment">Comment for (e.g.) the configuration file.</param>
        protected SettingValue(string name, string comment)
        {
            // The name is the key used for lookup in SettingsCollection and in the configuration
            // file, so it must be unique within a collection and contain no '='.
            _name = name;
            _comment = comment;
        }

        /// <summary>
        /// Attempts to parse this setting from a string representation. 
        /// </summary>
        /// <param name="valueAsString">The setting as a string.</param>
        /// <returns>True if parse succeeded and false otherwise.</returns>
        public abstract bool TryParse(string valueAsString);

        /// <summary>
        /// Tests if the settings are the same.
        /// </summary>
        /// <param name="setting">Setting to compare.</param>
        /// <returns>True if settings are same and false otherwise.</returns>
        public abstract bool IsSameAs(SettingValue setting);

        /// <summary>
        /// Returns the setting as a string.
        /// </summary>
        public abstract string ValueAsString
        {
            // The text written here must be accepted by TryParse for saving and loading to
            // round-trip.
            get;
        }

        /// <summary>
        /// Returns empty string if the setting has no min value.
        /// </summary>
        public abstract string MinValueAsString
        {
            get;
        }

        /// <summary>
        /// Returns empty string if the setting has no max value.
        /// </summary>
        public abstract string MaxValueAsString
        {
            get;
        }

        /// <summary>
        /// Returns false if the setting doesn't have min or max boundary value.
        /// </summary>
        public abstract bool HasMinMaxValue
        {
            get;
        }

        /// <summary>
        /// Returns false if the setting should not be saved.
        /// </summary>
        public abstract bool ShouldSave
        {
            // When false, the setting is left out of saved configuration files, so it keeps its
            // default after a reload.
            get;
        }

        /// <summary>
        /// Returns the name of the setting.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Returns the setting comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return _comment;
            }
        }
    }
}
