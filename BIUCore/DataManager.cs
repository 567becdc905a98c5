using BIUCore.Manager;

namespace BIUCore
{
    /// <summary>
    /// The core's shared managers. They are made on first use and read their data from DataFolder.
    /// </summary>
    public static partial class DataManager
    {
        private static readonly object sync = new object();
        private static string dataFolder;
        private static UIJobManager uiJobManager;
        private static RestorePointManager restorePointManager;

        /// <summary>
        /// The folder that holds the plans and the restore points: by default the application's
        /// data folder (AppDataFolder.Current). Setting it drops the managers, so the next use
        /// reads the plans kept there.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                lock (sync)
                {
                    if (string.IsNullOrEmpty(dataFolder))
                    {
                        dataFolder = AppDataFolder.Current;
                    }

                    return dataFolder;
                }
            }

            set
            {
                lock (sync)
                {
                    dataFolder = value;
                    if (uiJobManager != null)
                    {
                        uiJobManager.Close();
                    }

                    uiJobManager = null;
                    restorePointManager = null;
                }
            }
        }

        public static UIJobManager UIJobManagerInstance
        {
            get
            {
                lock (sync)
                {
                    if (uiJobManager == null)
                    {
                        uiJobManager = new UIJobManager(DataFolder, RestorePointManager);
                    }

                    return uiJobManager;
                }
            }
        }

        public static RestorePointManager RestorePointManager
        {
            get
            {
                lock (sync)
                {
                    if (restorePointManager == null)
                    {
                        restorePointManager = new RestorePointManager(DataFolder);
                    }

                    return restorePointManager;
                }
            }
        }
    }
}
