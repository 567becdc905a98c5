using System;
using System.IO;
using System.Windows.Forms;

namespace Utilities.Common
{
    public static class PathHelper
    {
        /// <summary>
        /// Lets the user pick a folder, starting at initialPath when it exists. Gives the folder,
        /// or an empty string when the user cancels.
        /// </summary>
        public static string BrowseFolder(string description, string initialPath)
        {
            using (var dialog = new FolderBrowserDialog { Description = description, ShowNewFolderButton = true })
            {
                if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
                {
                    dialog.SelectedPath = initialPath;
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
            }
        }

        public static bool IsDirectoryPath(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        /// <summary>
        /// True when both paths name the same folder (case and a trailing separator aside).
        /// </summary>
        public static bool IsDirEqual(string first, string second)
        {
            return string.Equals(Normalize(first), Normalize(second), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the candidate lies below the parent folder.
        /// </summary>
        public static bool IsSubDir(string parentDir, string candidate)
        {
            string parent = Normalize(parentDir);
            return parent.Length > 0 && Normalize(candidate).StartsWith(parent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            try
            {
                path = Path.GetFullPath(path);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                // A path that is not valid is compared as written.
            }
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
        }
    }
}
