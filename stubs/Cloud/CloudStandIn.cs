// Stand-in for the cloud providers (Google Drive, OneDrive, Dropbox, the vendor's storage): accounts, quota and files kept in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BIUCore.Common;
using BIUCore.Manager;
using BIUCore.Util;
using OnlineService.Interface;
using OnlineService.Models;

namespace BackItUp.OnlineService.Common
{
    /// <summary>
    /// The providers' side of the accounts. Under RootFolder each provider has a folder holding
    /// "&lt;email&gt;.xml" (the account) and the folder "&lt;email&gt;" (its files). An account
    /// is made at its first sign-in, with the free quota; the stand-in sells no plan, so every
    /// account is unpaid.
    /// </summary>
    public class CloudStandIn : ICloudService
    {
        private const long FreeQuota = 15L * 1024 * 1024 * 1024;

        private static readonly CloudStandIn instance = new CloudStandIn();

        private readonly object sync = new object();
        private readonly Dictionary<string, KeyValuePair<string, string>> codes = new Dictionary<string, KeyValuePair<string, string>>();
        private string rootFolder;

        public static CloudStandIn Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The folder the settings name (CloudStandInSettings), read at its first use.
        /// </summary>
        public string RootFolder
        {
            get
            {
                lock (sync)
                {
                    if (rootFolder == null)
                    {
                        rootFolder = CloudStandInSettings.Folder;
                    }
                }

                Directory.CreateDirectory(rootFolder);
                return rootFolder;
            }
        }

        public string GetAccountFolder(string provider, string email)
        {
            return Path.Combine(RootFolder, provider, ToFileName(email));
        }

        /// <summary>
        /// Signs in on the provider's page: makes the account at its first sign-in, else checks
        /// the password. Gives the authorization code, or null with the reason in error.
        /// </summary>
        public string SignIn(string provider, string email, string password, out string error)
        {
            email = (email ?? string.Empty).Trim().ToLowerInvariant();
            if (email.IndexOf('@') <= 0 || string.IsNullOrEmpty(password))
            {
                error = "Enter your e-mail address and password.";
                return null;
            }

            lock (sync)
            {
                string path = GetAccountFile(provider, email);
                CloudStandInAccount account = XmlStore.Load<CloudStandInAccount>(path);
                if (account == null)
                {
                    // An address with no account here gets one made on the spot with whatever
                    // password it gives. The providers' sign-in pages refuse an unknown account
                    // instead.
                    account = new CloudStandInAccount { Email = email, PasswordHash = Hash(password), TotalSpace = FreeQuota };
                    XmlStore.Save(path, account);
                }
                else if (account.PasswordHash != Hash(password))
                {
                    error = "The password is wrong.";
                    return null;
                }

                string code = Guid.NewGuid().ToString("N");
                codes[code] = new KeyValuePair<string, string>(provider, email);
                error = null;
                return code;
            }
        }

        /// <summary>
        /// True when an account of the e-mail, at any provider, has this password.
        /// </summary>
        public bool CheckPassword(string email, string password)
        {
            string name = ToFileName((email ?? string.Empty).Trim().ToLowerInvariant()) + ".xml";
            return Directory.GetDirectories(RootFolder)
                .Select(folder => XmlStore.Load<CloudStandInAccount>(Path.Combine(folder, name)))
                .Any(account => account != null && account.PasswordHash == Hash(password ?? string.Empty));
        }

        /// <summary>
        /// The files of the e-mail's accounts at every provider, newest first; none without an e-mail.
        /// </summary>
        public IList<FileInfo> GetFiles(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return new List<FileInfo>();
            }

            string name = ToFileName(email.Trim().ToLowerInvariant());
            return Directory.GetDirectories(RootFolder)
                .Select(folder => new DirectoryInfo(Path.Combine(folder, name)))
                .Where(folder => folder.Exists)
                .SelectMany(folder => folder.GetFiles("*", SearchOption.AllDirectories))
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .ToList();
        }

        /// <summary>
        /// Like an OAuth 2.0 token endpoint, this accepts a code only once and drops it even when
        /// the provider does not match. Unlike one, it checks no client credentials or redirect
        /// address, and a waiting code never expires.
        /// </summary>
        public string RedeemCode(string provider, string code)
        {
            lock (sync)
            {
                KeyValuePair<string, string> owner;
                if (string.IsNullOrEmpty(code) || !codes.TryGetValue(code, out owner))
                {
                    return null;
                }

                codes.Remove(code);
                if (owner.Key != provider)
                {
                    return null;
                }

                string path = GetAccountFile(provider, owner.Value);
                CloudStandInAccount account = XmlStore.Load<CloudStandInAccount>(path);
                if (account == null)
                {
                    return null;
                }

                // The token is a random GUID kept in the account file and stays valid until
                // RevokeToken. There is no expiry and no refresh token, unlike the providers'
                // access tokens, which expire.
                string token = Guid.NewGuid().ToString("N");
                account.Tokens.Add(token);
                XmlStore.Save(path, account);
                return token;
            }
        }

        public User GetUser(string provider, string token)
        {
            CloudStandInAccount account = FindAccount(provider, token);
            return account == null ? null : new User { Email = account.Email };
        }

        public Subscription GetSubscription(string provider, string token)
        {
            CloudStandInAccount account = FindAccount(provider, token);
            if (account == null)
            {
                return null;
            }

            return new Subscription
            {
                TotalSpace = account.TotalSpace,
                UsedSpace = DirectoryUtil.GetSize(GetAccountFolder(provider, account.Email)),
                IsPaid = false
            };
        }

        public void RevokeToken(string provider, string token)
        {
            lock (sync)
            {
                CloudStandInAccount account = FindAccount(provider, token);
                if (account != null)
                {
                    account.Tokens.Remove(token);
                    XmlStore.Save(GetAccountFile(provider, account.Email), account);
                }
            }
        }

        private CloudStandInAccount FindAccount(string provider, string token)
        {
            string folder = Path.Combine(RootFolder, provider);
            if (string.IsNullOrEmpty(token) || !Directory.Exists(folder))
            {
                return null;
            }

            return Directory.GetFiles(folder, "*.xml")
                .Select(XmlStore.Load<CloudStandInAccount>)
                .FirstOrDefault(account => account.Tokens.Contains(token));
        }

        private string GetAccountFile(string provider, string email)
        {
            return GetAccountFolder(provider, email) + ".xml";
        }

        private static string ToFileName(string email)
        {
            return string.Concat(email.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }

    /// <summary>
    /// An account of the cloud stand-in.
    /// </summary>
    public class CloudStandInAccount
    {
        public CloudStandInAccount()
        {
            Tokens = new List<string>();
        }

        public string Email { get; set; }

        public string PasswordHash { get; set; }

        public long TotalSpace { get; set; }

        public List<string> Tokens { get; set; }
    }
}
