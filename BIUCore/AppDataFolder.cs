// The one data folder of the application: settings (Utilities.AppSettings), plans, logs and the stand-ins'
// folders all live under it. Use Path.Combine(BIUCore.AppDataFolder.Current, ...) rather than a folder
// of your own. It is %APPDATA%\BackItUp unless the environment variable BACKITUP_DATA names
// another folder; tests and hosts may also set Current directly.
using System;
using System.IO;

namespace BIUCore
{
    public static class AppDataFolder
    {
        private const string EnvironmentVariable = "BACKITUP_DATA";

        private static string current;

        /// <summary>
        /// Gets or sets the data folder. It is created when first read.
        /// </summary>
        public static string Current
        {
            get
            {
                string folder = current;
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetEnvironmentVariable(EnvironmentVariable);
                    if (string.IsNullOrEmpty(folder))
                    {
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BackItUp");
                    }
                    current = folder;
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
            set
            {
                current = value;
            }
        }
    }
}
