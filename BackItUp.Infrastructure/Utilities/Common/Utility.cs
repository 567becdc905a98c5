using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using BackItUp.Infrastructure.Helper;
using BackItUp.NLogger;
using Ellemex.License;

namespace Utilities.Common
{
    public static class Utility
    {
        /// <summary>
        /// The product variant the licence grants. Home (1) is the paid variant, which shows no pro
        /// badges (BackupOptionViewModel.IsEnabledProOverlayByVariant, UserControlTargets.IsNetworkProFeature).
        /// </summary>
        public enum VariantType
        {
            Home = 1,
            Trial = 2,
        }

        private const int ErrorMoreData = 234;

        private static readonly char[] InvalidNameCharacters =
            "\\/:*?\"<>|$.".ToCharArray().Concat(Path.GetInvalidFileNameChars()).ToArray();

        public static int GetVariant()
        {
            return LicenseServer.GetVariant();
        }

        public static VariantType GetVariantType()
        {
            return (VariantType)GetVariant();
        }

        /// <summary>
        /// Gets the text of the singular key when the count is 1, else the text of the plural key.
        /// </summary>
        public static string GetSingularOrPluralString(long count, string singularKey, string pluralKey)
        {
            return ResourceProvider.LoadString(count == 1 ? singularKey : pluralKey);
        }

        /// <summary>
        /// Opens a file, folder or web address with the program the system has for it.
        /// </summary>
        public static void OnStartProcess(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("Cannot open " + path, ex);
            }
        }

        /// <summary>
        /// Shows a window modally. The dialogs shown here are NormalWindows, which are owned by the
        /// main window from their construction.
        /// </summary>
        public static bool? PopupDialog(Window window)
        {
            return window.ShowDialog();
        }

        /// <summary>
        /// True when a plan name holds a character that cannot be part of a file name, or one of
        /// $ and the dot.
        /// </summary>
        public static bool ContainsInvalidCharacters(string name)
        {
            return name != null && name.IndexOfAny(InvalidNameCharacters) >= 0;
        }

        /// <summary>
        /// Gives the deepest existing folder of a path (empty when none exists), so a folder
        /// browser can start there.
        /// </summary>
        public static string TrimTargetPath(string path)
        {
            try
            {
                path = (path ?? string.Empty).Trim();
                while (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    path = Path.GetDirectoryName(path);
                }
                return path ?? string.Empty;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        public static bool IsOpticalDisc(string path)
        {
            try
            {
                string root = Path.GetPathRoot(path);
                return !string.IsNullOrEmpty(root) && InfrastructureUtility.GetDriveType(root) == DriveType.CDRom;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the UNC path of a path on a mapped network drive ("Z:\a" becomes "\\server\share\a"),
        /// an empty string when the drive's connection cannot be read, and any other path unchanged.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            string root = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\") || new DriveInfo(root).DriveType != DriveType.Network)
            {
                return path;
            }

            // The remote name (\\server\share) that the drive letter is mapped to.
            int length = 260;
            var remoteName = new StringBuilder(length);
            int result = WNetGetConnection(root.Substring(0, 2), remoteName, ref length);
            if (result == ErrorMoreData)
            {
                remoteName = new StringBuilder(length);
                result = WNetGetConnection(root.Substring(0, 2), remoteName, ref length);
            }
            return result != 0 ? string.Empty : remoteName.ToString().TrimEnd('\\') + path.Substring(2);
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Gives the zero-based week of the month a day falls in, counted from the 1st: days 1-7
        /// are week 0, so a weekday's nth occurrence in the month is week n-1.
        /// </summary>
        public static int GetWeekOfMonth(DateTime date)
        {
            return (date.Day - 1) / 7;
        }

        public static bool IsWindowsVistaLater()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        /// <summary>
        /// True when the system can use GPT disks: Windows Vista and later, or a 64-bit Windows.
        /// </summary>
        public static bool IsGPTSupported()
        {
            return IsWindowsVistaLater() || Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Ends a Func&lt;T&gt; started with BeginInvoke whose state object is the Func itself, and
        /// gives its result.
        /// </summary>
        public static T EndInvokeFunc<T>(IAsyncResult ar)
        {
            return ((Func<T>)ar.AsyncState).EndInvoke(ar);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
