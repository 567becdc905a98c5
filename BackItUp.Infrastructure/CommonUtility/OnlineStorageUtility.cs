using System;
using System.Linq;
using System.Text.RegularExpressions;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Util;
using BIUCore;
using BIUCore.Cloud;
using BIUCore.Models;

namespace BackItUp.Infrastructure.CommonUtility
{
    /// <summary>
    /// What the sign-in pages of the cloud providers and their redirect come with.
    /// </summary>
    public class OAuthResult
    {
        public OAuthResult(OnlineStorageUtility.ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public OnlineStorageUtility.ErrorCode ErrorCode { get; private set; }
    }

    public static class OnlineStorageUtility
    {
        /// <summary>
        /// Where the sign-in pages send their code: the listener SignInWindow opens.
        /// </summary>
        public const string RedirectUri = "http://localhost:9999/";

        public enum ErrorCode
        {
            None,
            AccessDenied,
            NoCode
        }

        /// <summary>
        /// The authorization code in an address, a query or a page title ("code=..."); empty when
        /// there is none.
        /// </summary>
        public static string GetCodeFromQuery(string text)
        {
            Match match = Regex.Match(text ?? string.Empty, @"(?:^|[?&#\s])code=([^&#\s]*)");
            return match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : string.Empty;
        }

        /// <summary>
        /// The page shown while the code of a sign-in is being exchanged.
        /// </summary>
        public static string GetProcessingHTML(OnlineTarget target)
        {
            return "<html><head><title>BIU " + CloudHelper.ToProvider(target) + " Processing</title></head><body></body></html>";
        }

        /// <summary>
        /// The e-mail of the account signed in at the storage, or empty.
        /// </summary>
        public static string GetEmailByStorageType(OnlineTarget target)
        {
            if (target == OnlineTarget.Ellemex)
            {
                return DataManager.MyCloudInstance.IsLogedIn() ? DataManager.MyCloudInstance.GetEmail() : string.Empty;
            }

            CloudStorageProvider provider = CloudHelper.ToProvider(target);
            return CloudManager.Instance.CloudList.FirstOrDefault(cloud => cloud.CloudProvider == provider && cloud.IsSignedIn).GetEmail();
        }

        public static Uri GetEllemexStorageLoginUri()
        {
            return SignInPageServer.Instance.GetLoginUri(CloudStorageProvider.Ellemex.ToString(), RedirectUri);
        }

        public static Uri GetGoogleDriveLoginUri()
        {
            return SignInPageServer.Instance.GetLoginUri(CloudStorageProvider.GoogleDrive.ToString(), RedirectUri);
        }

        public static Uri GetOneDriveLoginUri()
        {
            return SignInPageServer.Instance.GetLoginUri(CloudStorageProvider.OneDrive.ToString(), RedirectUri);
        }

        public static Uri GetAmazonLoginUri()
        {
            return SignInPageServer.Instance.GetLoginUri("Amazon", RedirectUri);
        }

        /// <summary>
        /// How the sign-in of a redirect address ended. The providers' pages all answer alike, with
        /// "error=..." or "code=..." in the query.
        /// </summary>
        public static OAuthResult GetOAuthResult(Uri uri, OnlineTarget type)
        {
            string query = uri == null ? string.Empty : uri.Query;
            if (Regex.IsMatch(query, @"[?&]error="))
            {
                return new OAuthResult(ErrorCode.AccessDenied);
            }

            return new OAuthResult(string.IsNullOrEmpty(GetCodeFromQuery(query)) ? ErrorCode.NoCode : ErrorCode.None);
        }
    }
}
