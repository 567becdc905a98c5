using BackItUp.OnlineService;
using BIUCore.Cloud;
using BIUCore.Models;
using Utilities.Common;

namespace BackItUp.Infrastructure.Models
{
    /// <summary>
    /// A device a plan can back up to, as the target controls show it.
    /// </summary>
    public partial class BackupTargetDeviceInfo
    {
        public bool IsEnabled { get; set; }

        public string RootDirectory { get; set; }

        public string DisplayDriveName { get; set; }

        public string ImagePath { get; set; }

        public string HoverImagePath { get; set; }
    }

    /// <summary>
    /// An online account a plan can back up to.
    /// </summary>
    public partial class BackupTargetOnlineDeviceInfo : BackupTargetDeviceInfo
    {
        public IMyCloud CloudEntity { get; private set; }

        public OnlineTarget OnlineTarget { get; private set; }

        /// <summary>
        /// The account's e-mail address.
        /// </summary>
        public string Text { get; private set; }

        public long UsedSpace { get; private set; }

        public long TotalSize { get; private set; }

        /// <summary>
        /// The entry of a signed-in cloud account; null for no cloud or an account that is not signed in.
        /// </summary>
        public static BackupTargetOnlineDeviceInfo Create(IMyCloud cloud)
        {
            if (!cloud.IsLogedIn())
            {
                return null;
            }

            string imageKey;
            switch (cloud.CloudProvider)
            {
                case CloudStorageProvider.GoogleDrive:
                    imageKey = "IMG_BACKUP_ADDCLOUD_GOOGLEDRIVE";
                    break;
                case CloudStorageProvider.OneDrive:
                    imageKey = "IMG_BACKUP_ADDCLOUD_ONEDRIVE";
                    break;
                case CloudStorageProvider.Ellemex:
                    imageKey = "IMG_BACKUP_ADDCLOUD_ELLEMEX";
                    break;
                default:
                    imageKey = "IMG_CloudDefault";
                    break;
            }

            return new BackupTargetOnlineDeviceInfo
            {
                CloudEntity = cloud,
                OnlineTarget = CloudHelper.ToOnlineTarget(cloud.CloudProvider),
                Text = cloud.GetEmail(),
                DisplayDriveName = cloud.GetEmail(),
                UsedSpace = cloud.UsedSpace,
                TotalSize = cloud.TotalSize,
                IsEnabled = true,
                ImagePath = ResourceProvider.LoadString(imageKey),
                HoverImagePath = ResourceProvider.LoadString(imageKey)
            };
        }
    }
}
