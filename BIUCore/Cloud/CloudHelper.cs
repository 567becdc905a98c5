using System;
using System.IO;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using BackItUp.OnlineService.Util;
using BIUCore.Models;

namespace BIUCore.Cloud
{
    public static class CloudHelper
    {
        /// <summary>
        /// The pages of the provider's site the application links to.
        /// </summary>
        public enum ShortenerUrlKeyword
        {
            MyFilesInLastBackup
        }

        public class CloudAccountComparedEntity
        {
            public string Email { get; set; }

            public OnlineTarget OnlineTarget { get; set; }
        }

        /// <summary>
        /// The root of the cloud storage. A cloud plan keeps its target path relative to it.
        /// </summary>
        public static string GetRootPath()
        {
            return CloudStandIn.Instance.RootFolder;
        }

        /// <summary>
        /// The folder a new plan of the vendor's storage backs up to.
        /// </summary>
        public static string GetDefaultPath()
        {
            return Path.Combine(GetRootPath(), "Ellemex BackItUp");
        }

        /// <summary>
        /// The address of a page of the provider's site. A user signed in with the plan's account
        /// goes straight to the page, anyone else through the site's sign-in first. The site here
        /// is the cloud stand-in's, on plain http, so isSecure changes nothing.
        /// </summary>
        public static string GetShortenerUrl(ShortenerUrlKeyword keyword, bool isSignedIn, bool isSecure)
        {
            string path = "files/" + keyword;
            return SignInPageServer.Instance.GetPageUri(isSignedIn ? path : "signin/" + path).AbsoluteUri;
        }

        public static bool IsSimilarCloudAccount(CloudAccountComparedEntity first, CloudAccountComparedEntity second)
        {
            return first != null && second != null
                && first.OnlineTarget == second.OnlineTarget
                && string.Equals(first.Email, second.Email, StringComparison.OrdinalIgnoreCase);
        }

        public static CloudStorageProvider ToProvider(OnlineTarget target)
        {
            switch (target)
            {
                case OnlineTarget.OneDrive:
                    return CloudStorageProvider.OneDrive;
                case OnlineTarget.GoogleDrive:
                    return CloudStorageProvider.GoogleDrive;
                case OnlineTarget.Dropbox:
                    return CloudStorageProvider.Dropbox;
                case OnlineTarget.Ellemex:
                    return CloudStorageProvider.Ellemex;
                default:
                    return CloudStorageProvider.None;
            }
        }

        public static OnlineTarget ToOnlineTarget(CloudStorageProvider provider)
        {
            switch (provider)
            {
                case CloudStorageProvider.OneDrive:
                    return OnlineTarget.OneDrive;
                case CloudStorageProvider.GoogleDrive:
                    return OnlineTarget.GoogleDrive;
                case CloudStorageProvider.Dropbox:
                    return OnlineTarget.Dropbox;
                case CloudStorageProvider.Ellemex:
                    return OnlineTarget.Ellemex;
                default:
                    return OnlineTarget.Unknown;
            }
        }
    }
}
