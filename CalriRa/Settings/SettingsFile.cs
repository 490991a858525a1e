using CalriRa.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalriRa.Settings
{
    /// <summary>
    /// Loads the default configuration once, when the type is first used, and exposes the parsed
    /// process and MCU settings.
    /// </summary>
    public static class SettingsFile
    {
        public static int MaxCommentLineLength; // = 80 - we never go above for comments in config files
        public static string DefaultConfigFileLocation; // = "Default Settings.conf"

        //these are loaded at first start up and are used after the start up:
        private static ProcessSettings _loadedProcessSettings;
        private static MCUSettings _loadedMCUSettings;
        private static KeyValueCfg _currentConfigFile;

        /// <summary>
        /// Any failure while loading is swallowed. If the file is missing or unreadable it is
        /// rewritten with defaults and then loaded again; if it cannot be rewritten, the defaults
        /// are used.
        /// </summary>
        static SettingsFile()
        {
            MaxCommentLineLength = 80;
            DefaultConfigFileLocation = "Default Settings.conf";
            //try to load the config file and if it didn't exist or parse right, then just overwrite it with defaults:
            try
            {
                LoadCfgFile(DefaultConfigFileLocation);
            }
            catch
            {
                //Ignore.
            }

            // A file that fails this check is overwritten, so any values the user edited in it are
            // lost.
            if (_currentConfigFile == null || _loadedProcessSettings == null || _loadedMCUSettings == null)
            {
                //error - try to replace it:
                try
                {
                    SaveDefaultCfgFile(); //broken, save it
                }
                catch
                {
                    // The file cannot be written, so the defaults are used without it.
                    _loadedProcessSettings = new ProcessSettings();
                    _loadedMCUSettings = new MCUSettings();
                }

                try
                {
                    LoadCfgFile(DefaultConfigFileLocation); //try to load it again
                }
                catch
                {
                    //Ignore.
                }
            }
        }

        public static ProcessSettings LoadedProcessSettings
        {
            get
            {
                return _loadedProcessSettings;
            }
        }

        public static MCUSettings LoadedMCUSettings
        {
            get
            {
                return _loadedMCUSettings;
            }
        }

        public static void LoadCfgFile(string configFileLocation)
        {
            // Fresh defaults every time, so keys that are absent from the file keep their default
            // values.
            ProcessSettings procSettings = new ProcessSettings();
            MCUSettings mcuSettings = new MCUSettings();

            //ensure file lookup works as expected:
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            KeyValueCfg cfgFile = KeyValueCfg.FromFile(configFileLocation);
            if (cfgFile != null)
            {
                // When the file is missing, nothing is assigned, so the settings loaded earlier
                // stay in effect.
                foreach (var pair in cfgFile.GetAll())
                {
                    // A key is tried against the process settings first. The MCU settings are
                    // tried only when the process settings have no such name or the value fails
                    // to parse there.
                    if (!procSettings.TrySetSetting(pair.Key, pair.Value))
                    {
                        mcuSettings.TrySetSetting(pair.Key, pair.Value);
                    }
                }
                _currentConfigFile = cfgFile;
                _loadedProcessSettings = procSettings;
                _loadedMCUSettings = mcuSettings;
            }
        }

        private static void SaveDefaultCfgFile()
        {
            // Overwrites the default file with freshly constructed defaults.
            SaveCfg(new ProcessSettings(), new MCUSettings(), DefaultConfigFileLocation);
        }

        /// <summary>
        /// Saves a configuration file
        /// </summary>
        /// <param name="processSettings">Process settings.</param>
        /// <param name="mcuSettings">MCU settings.</param>
        /// <param name="filePath">File path and name to save settings.</param>
        public static void SaveCfg(ProcessSettings processSettings, MCUSettings mcuSettings, string filePath)
        {
            SettingValue[] processSetList = processSettings.GetAllSettings();
            SettingValue[] mcuSetList = mcuSettings.GetAllSettings();

            List<string> lines = new List<string>();

            SplitCommentOverLines(lines, "ObraTor Lifetime Reader Configuration File.");
            SplitCommentOverLines(lines, "Usage: \"variable=value\"");
            SplitCommentOverLines(lines, "Do not quote variables or values, whitespace before/after \"=\" is OK. One line per variable=value.");
            lines.Add("#");
            SplitCommentOverLines(lines, "Configuration file automatically created with defaults for all settings when file doesn't exist. Comments describing the variables are also created at that time.");
            SplitCommentOverLines(lines, "Configuration file for the default settings (loaded automatically at startup): \"" + DefaultConfigFileLocation + "\"");
            lines.Add(""); lines.Add("");

            lines.Add("#");
            lines.Add("# PROCESS SETTINGS");
            SplitCommentOverLines(lines, ProcessSettings.SettingsDescription);
            lines.Add("#");
            lines.Add("");

            foreach (SettingValue setting in processSetList)
            {
                FormatSettingForFile(lines, setting);
            }
            lines.Add("");

            lines.Add("#");
            lines.Add("# MCU SETTINGS");
            SplitCommentOverLines(lines, MCUSettings.SettingsDescription);
            lines.Add("#");
            lines.Add("");
            foreach (SettingValue setting in mcuSetList)
            {
                FormatSettingForFile(lines, setting);
            }

            // Passing the lines through KeyValueCfg trims every line before it is written.
            KeyValueCfg cfgFile = KeyValueCfg.FromString(lines.ToArray());
            cfgFile.SaveToFile(filePath);
        }

        /// <summary>
        /// Splits lines longer than MaxCommentLineLength
        /// </summary>
        /// <param name="lines">Lines to add.</param>
        /// <param name="comment">Comment to evaluate if it goes over the length.</param>
        private static void SplitCommentOverLines(List<string> lines, string comment)
        {
            // Two characters are added for the "# " prefix.
            if (comment.Length + 2 <= MaxCommentLineLength)
            {
                lines.Add("# " + comment);
                return;
            }
            StringBuilder currentString = new StringBuilder(MaxCommentLineLength);
            string[] tokens = TokenizeString(comment);
            currentString.Append("# ");
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i];
                // Strict less-than leaves room for the trailing space. A single word longer than
                // the limit still goes on its own line without being broken.
                if (currentString.Length + token.Length + 1 < MaxCommentLineLength)
                {
                    //it fits:
                    currentString.Append(token);
                }
                else
                {
                    //finish current string:
                    lines.Add(currentString.ToString().Trim());
                    currentString.Clear();
                    currentString.Append("# ");
                    currentString.Append(token);
                }
                if (i < tokens.Length - 1)
                {
                    currentString.Append(" "); //word seperator
                }
            }
            lines.Add(currentString.ToString().Trim());
        }

        /// <summary>
        /// Splits and cleans a value string by spaces.
        /// </summary>
        /// <param name="value">Value string.</param>
        /// <returns>A string array.</returns>
        private static string[] TokenizeString(string value)
        {
            string[] words = value.Split(new char[] { ' ' });
            List<string> tokens = new List<string>(words.Length);
            foreach (string word in words)
            {
                string token = word.Trim();
                // Repeated spaces produce empty pieces, which are dropped here.
                if (!string.IsNullOrEmpty(token))
                {
                    tokens.Add(token);
                }
            }
            return tokens.ToArray();
        }

        /// <summary>
        /// Formats a setting to a string and adds the string to the lines.
        /// </summary>
        /// <param name="lines">Lines to add.</param>
        /// <param name="setting">Setting to evaluate.</param>
        private static void FormatSettingForFile(List<string> lines, SettingValue setting)
        {
            // A skipped setting leaves no comment or line at all, so it keeps its default when the
            // file is loaded.
            if (!setting.ShouldSave)
            {
                return;
            }
            SplitCommentOverLines(lines, setting.Comment);
            if (setting.HasMinMaxValue)
            {
                lines.Add("# MinValue=" + setting.MinValueAsString + ", MaxValue=" + setting.MaxValueAsString);
            }
            // Writes the raw name=value line. An empty value would read back as not found.
            lines.Add(setting.Name + "=" + setting.ValueAsString);
            lines.Add("");
        }
    }
}
