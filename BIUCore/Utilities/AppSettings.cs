// Application settings: one text value per key, kept in settings.xml under BIUCore.AppDataFolder and
// written with XmlSerializer on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    public class AppSettings
    {
        private static readonly object instanceLock = new object();
        private static AppSettings instance;

        private readonly string filePath;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Reads the settings kept in the given file; a missing file gives no settings.
        /// </summary>
        public AppSettings(string filePath)
        {
            this.filePath = filePath;
            Load();
        }

        /// <summary>
        /// Gets the settings of the application, kept in settings.xml in the data folder.
        /// </summary>
        public static AppSettings Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new AppSettings(Path.Combine(BIUCore.AppDataFolder.Current, "settings.xml"));
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets whether this installation is the freemium edition, which offers no vendor storage
        /// and no storage upgrade. It is the setting "IsFreemiumVersion"; unset means the full edition.
        /// </summary>
        public bool IsFreemiumVersion
        {
            get { return GetBoolean("IsFreemiumVersion", false); }
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            bool value;
            string text = GetString(key, null);
            return text != null && bool.TryParse(text, out value) ? value : defaultValue;
        }

        public string GetString(string key, string defaultValue)
        {
            lock (values)
            {
                string value;
                return values.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Stores a value and saves the file. A null value (such as an undetermined check box)
        /// removes the setting, so its readers get their default again.
        /// </summary>
        public void SetSetting(string key, object value)
        {
            lock (values)
            {
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                Save();
            }
        }

        private void Load()
        {
            foreach (Setting setting in BIUCore.Manager.XmlStore.Load<Setting[]>(filePath) ?? new Setting[0])
            {
                values[setting.Key] = setting.Value;
            }
        }

        private void Save()
        {
            var settings = new List<Setting>();
            foreach (KeyValuePair<string, string> pair in values)
            {
                settings.Add(new Setting { Key = pair.Key, Value = pair.Value });
            }

            BIUCore.Manager.XmlStore.Save(filePath, settings.ToArray());
        }

        public class Setting
        {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlAttribute]
            public string Value { get; set; }
        }
    }
}
