using System.ComponentModel;
using System.IO;

namespace BIUCore.Native
{
    /// <summary>
    /// A drive as the target lists show it. For a disc recorder returned by
    /// ODDBackupMethods.GetDevices it also carries the recorder's id, name and drive letter.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        private bool isEnabled;
        private bool isChecked;
        private string descriptionForRestore;
        private string osImage;

        public uint Id { get; set; }

        public string Name { get; set; }

        public char Drive { get; set; }

        public string Text { get; set; }

        public string RootDirectory { get; set; }

        public DriveType Type { get; set; }

        public string DriveFormat { get; set; }

        public long TotalFreeSpace { get; set; }

        public long TotalSize { get; set; }

        public string VolumeLabel { get; set; }

        public string ImagePath { get; set; }

        public string HoverImagePath { get; set; }

        public string FreeSpace { get; set; }

        public bool IsStoragePool { get; set; }

        public bool IsDynamic { get; set; }

        public bool IsGPT { get; set; }

        public bool IsSystemPartition { get; set; }

        public long StartSector { get; set; }

        public long EndSector { get; set; }

        public string DiskNumber { get; set; }

        // The members below change while the item is shown in a list, so they notify.
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; this.OnPropertyChanged("IsEnabled"); }
        }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set { this.isChecked = value; this.OnPropertyChanged("IsChecked"); }
        }

        public string DescriptionForRestore
        {
            get { return this.descriptionForRestore; }
            set { this.descriptionForRestore = value; this.OnPropertyChanged("DescriptionForRestore"); }
        }

        public string OSImage
        {
            get { return this.osImage; }
            set { this.osImage = value; this.OnPropertyChanged("OSImage"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// An optical drive in the target lists.
    /// </summary>
    public class SCSIDeviceInfo : DeviceInfo
    {
        public bool IsWriteable { get; set; }
    }
}
