using System;
using System.Collections.Generic;
using System.Linq;
using FileExplorer.Model;
using Utilities.Common;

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
                    FileBase item = RootFolder;
                    while (item != null && !PathHelper.IsDirEqual(item.FullPath, path))
                    {
                        item.LoadChildren();
                        item = item.Children.FirstOrDefault(i => PathHelper.IsDirEqual(i.FullPath, path) || PathHelper.IsSubDir(i.FullPath, path));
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
    }
}
