using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using FileExplorer.Helper;

namespace FileExplorer.Model
{
    /// <summary>
    /// An item of the explorer tree: a file, a folder, a drive, or the root (no path) that holds
    /// the local drives. What a folder holds is read when it is first expanded. Checking a folder
    /// checks all it holds; its check is null when only part of what it holds is checked.
    /// </summary>
    public class FileBase : IFile, INotifyPropertyChanged
    {
        // Stands in the children of a folder not read yet, so the tree offers to expand it.
        private static readonly FileBase Placeholder = new FileBase(null, string.Empty, string.Empty, false);

        private bool? isChecked;
        private bool isExpanded;
        private bool isLoaded;

        public FileBase(FileBase parent, string fullPath, string name, bool isFolder)
        {
            Parent = parent;
            FullPath = fullPath;
            Name = name;
            Children = new ObservableCollection<FileBase>();
            isChecked = parent != null && parent.isChecked == true;
            isLoaded = !isFolder;
            if (isFolder && parent != null)
            {
                Children.Add(Placeholder);
            }
        }

        /// <summary>
        /// Raised by every item of every explorer whose check changes.
        /// </summary>
        public static event EventHandler<ContentEventArgs<IFile>> ItemCheckedChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public FileBase Parent { get; private set; }

        public string FullPath { get; private set; }

        public string Name { get; private set; }

        public ObservableCollection<FileBase> Children { get; private set; }

        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                SetIsChecked(value, true, true, true);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                if (value)
                {
                    LoadChildren();
                }

                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Reads what a folder holds once: the ready local drives for the root, else its folders
        /// and then its files. Linked folders are left out, as counting leaves them out.
        /// </summary>
        internal void LoadChildren()
        {
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;
            Children.Clear();
            try
            {
                if (Parent == null)
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives().Where(i => (i.DriveType == DriveType.Fixed || i.DriveType == DriveType.Removable || i.DriveType == DriveType.Network) && i.IsReady))
                    {
                        Children.Add(new FileBase(this, drive.RootDirectory.FullName, drive.Name, true));
                    }
                }
                else
                {
                    var folder = new DirectoryInfo(FullPath);
                    foreach (DirectoryInfo item in folder.EnumerateDirectories().Where(i => (i.Attributes & FileAttributes.ReparsePoint) == 0))
                    {
                        Children.Add(new FileBase(this, item.FullName, item.Name, true));
                    }

                    foreach (FileInfo item in folder.EnumerateFiles())
                    {
                        Children.Add(new FileBase(this, item.FullName, item.Name, false));
                    }
                }
            }
            catch (Exception)
            {
                // A folder that cannot be read shows nothing in it.
            }
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent, bool isProperty)
        {
            if (value == isChecked)
            {
                return;
            }

            isChecked = value;
            if (updateChildren && value.HasValue && isLoaded)
            {
                foreach (FileBase child in Children)
                {
                    child.SetIsChecked(value, true, false, false);
                }
            }

            OnPropertyChanged("IsChecked");
            var handler = ItemCheckedChanged;
            if (handler != null)
            {
                handler(this, new ContentEventArgs<IFile>(this, isProperty));
            }

            if (updateParent && Parent != null)
            {
                Parent.UpdateCheckFromChildren();
            }
        }

        private void UpdateCheckFromChildren()
        {
            bool? state = null;
            if (Children.All(i => i.isChecked == true))
            {
                state = true;
            }
            else if (Children.All(i => i.isChecked == false))
            {
                state = false;
            }

            SetIsChecked(state, false, true, true);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
