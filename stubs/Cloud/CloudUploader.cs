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
        /// The account of a cloud plan, or null; a plan without a provider belongs to the vendor's
        /// storage.
        /// </summary>
        public static IMyCloud FindCloud(BackupJob job)
        {
            OnlineTarget target = job.ExtendJobTarget == null ? OnlineTarget.Unknown : job.ExtendJobTarget.OnlineTarget;
            if (CloudHelper.ToProvider(target) == CloudStorageProvider.None)
            {
                target = OnlineTarget.Ellemex;
            }

            return CloudManager.Instance.FindCloudByEmail(target, job.Option == null ? null : job.Option.OnlineUserEmail);
        }

        /// <summary>
        /// The folder a cloud plan's data goes to: its target path, taken relative to the cloud
        /// root, in the folder of the plan's account (its root for a path outside the cloud root).
        /// Null when the account is not signed in here.
        /// </summary>
        public static string GetTargetFolder(BackupJob job)
        {
            IMyCloud cloud = FindCloud(job);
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
            else if (relative.IndexOf(':') == 1 || relative.StartsWith(@"\\"))
            {
                // A drive or share path the target page kept from a local target is not under the cloud root.
                relative = string.Empty;
            }

            return Path.Combine(CloudStandIn.Instance.GetAccountFolder(cloud.CloudProvider.ToString(), cloud.Email), relative.TrimStart('\\', '/'));
        }
    }
}
