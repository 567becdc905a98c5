using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileExplorer.Model;

namespace FileExplorer.ViewModel
{
    /// <summary>
    /// The tree of the local drives' folders and files, with the checked items read and set by
    /// path.
    /// </summary>
    public class FileExplorerViewModel : IDisposable
    {
        /// <summary>
        /// The root holding the local drives; its children are what the tree shows.
        /// </summary>
        public FileBase RootFolder { get; private set; }

        /// <summary>
        /// True while SetCheckedPaths is checking items.
        /// </summary>
        public bool IsChecking { get; private set; }

        public void LoadLocalExplorer()
        {
            RootFolder = new FileBase(null, string.Empty, string.Empty, true);
            RootFolder.LoadChildren();
        }

        /// <summary>
        /// The outermost checked folders and files.
        /// </summary>
        public IEnumerable<string> GetCheckedPaths()
        {
            var result = new List<string>();
            if (RootFolder != null)
            {
                foreach (FileBase drive in RootFolder.Children)
                {
                    AddCheckedPaths(drive, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the items with these paths, reading the folders on the way to them. A path the
        /// tree does not hold (a folder gone, a drive not ready) is left out.
        /// </summary>
        public void SetCheckedPaths(IEnumerable<string> paths)
        {
            if (RootFolder == null)
            {
                return;
            }

            IsChecking = true;
            try
            {
                foreach (string path in paths.Where(i => !string.IsNullOrEmpty(i)))
                {
                    string fullPath = Path.GetFullPath(path);
                    FileBase item = RootFolder;
                    while (item != null && !IsSameOrUnder(item.FullPath, fullPath))
                    {
                        item.LoadChildren();
                        item = item.Children.FirstOrDefault(i => IsSameOrUnder(fullPath, i.FullPath));
                    }

                    if (item != null)
                    {
                        item.IsChecked = true;
                    }
                }
            }
            finally
            {
                IsChecking = false;
            }
        }

        public void Dispose()
        {
            RootFolder = null;
        }

        private static void AddCheckedPaths(FileBase item, List<string> result)
        {
            if (item.IsChecked == true)
            {
                result.Add(item.FullPath);
            }
            else if (item.IsChecked == null)
            {
                foreach (FileBase child in item.Children)
                {
                    AddCheckedPaths(child, result);
                }
            }
        }

        private static bool IsSameOrUnder(string path, string folder)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
            {
                return false;
            }

            string trimmedPath = path.TrimEnd(Path.DirectorySeparatorChar);
            string trimmedFolder = folder.TrimEnd(Path.DirectorySeparatorChar);
            return trimmedPath.Equals(trimmedFolder, StringComparison.OrdinalIgnoreCase)
                || trimmedPath.StartsWith(trimmedFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
