// Stand-in for the upload of a cloud plan: its data goes into its account's folder of the cloud stand-in.
using System.IO;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using BIUCore.Cloud;
using BIUCore.Models;

namespace BIUCore.OnlineUploader
{
    public static class CloudUploader
    {
        /// <summary>
        /// The folder a cloud plan's data goes to, made when missing: its target path, taken
        /// relative to the cloud root, in the folder of the plan's account. A plan without a
        /// provider belongs to the vendor's storage. Null when the account is not signed in here.
        /// </summary>
        public static string GetTargetFolder(BackupJob job)
        {
            OnlineTarget target = job.ExtendJobTarget == null ? OnlineTarget.Unknown : job.ExtendJobTarget.OnlineTarget;
            CloudStorageProvider provider = CloudHelper.ToProvider(target);
            if (provider == CloudStorageProvider.None)
            {
                target = OnlineTarget.Ellemex;
                provider = CloudStorageProvider.Ellemex;
            }

            string email = job.Option == null ? null : job.Option.OnlineUserEmail;
            IMyCloud cloud = CloudManager.Instance.FindCloudByEmail(target, email);
            if (!cloud.IsLogedIn())
            {
                return null;
            }

            string relative = job.TargetPath ?? string.Empty;
            string root = CloudHelper.GetRootPath();
            if (relative.StartsWith(root))
            {
                relative = relative.Substring(root.Length);
            }

            string folder = Path.Combine(CloudStandIn.Instance.GetAccountFolder(provider.ToString(), cloud.Email), relative.TrimStart('\\', '/'));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
