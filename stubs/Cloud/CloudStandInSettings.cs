// Settings of the cloud stand-in: the folder of its accounts and files, and the loopback port of its pages.
using System.Globalization;
using System.IO;
using Utilities;

namespace BIUCore.Common
{
    /// <summary>
    /// The settings of the cloud stand-in: "CloudFolder", the folder of the accounts and their
    /// files ("Cloud" in the data folder when unset), and "CloudPagePort", the loopback port of
    /// the providers' pages (9998 when unset).
    /// </summary>
    public static class CloudStandInSettings
    {
        public static string Folder
        {
            get { return AppSettings.Instance.GetString("CloudFolder", Path.Combine(AppDataFolder.Current, "Cloud")); }
        }

        public static int PagePort
        {
            get { return int.Parse(AppSettings.Instance.GetString("CloudPagePort", "9998"), CultureInfo.InvariantCulture); }
        }
    }
}
