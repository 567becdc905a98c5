using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackItUp.OnlineService;
using BIUCore.DataModel;
using BIUCore.Manager;
using BIUCore.Models;

namespace BIUCore.Cloud
{
    /// <summary>
    /// The user's signed-in cloud accounts, kept in CloudAccounts.xml of the application data
    /// folder.
    /// </summary>
    public class CloudManager
    {
        private static readonly object instanceLock = new object();
        private static CloudManager instance;

        private readonly List<MyCloud> clouds = new List<MyCloud>();
        private readonly string filePath;

        private CloudManager(string filePath)
        {
            this.filePath = filePath;
            List<CloudAccountInfo> saved = XmlStore.Load<List<CloudAccountInfo>>(filePath);
            if (saved != null)
            {
                clouds.AddRange(saved.Select(info => new MyCloud(info)));
            }
        }

        public static CloudManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new CloudManager(Path.Combine(AppDataFolder.Current, "CloudAccounts.xml"));
                    }

                    return instance;
                }
            }
        }

        public event EventHandler<CloudManagerListChangedEventArgs> CloudListChanged;

        /// <summary>
        /// A copy of the account list.
        /// </summary>
        public IList<IMyCloud> CloudList
        {
            get
            {
                lock (clouds)
                {
                    return clouds.Cast<IMyCloud>().ToList();
                }
            }
        }

        /// <summary>
        /// The account of the target with the e-mail (any case), or null.
        /// </summary>
        public IMyCloud FindCloudByEmail(OnlineTarget target, string email)
        {
            CloudStorageProvider provider = CloudHelper.ToProvider(target);
            lock (clouds)
            {
                return clouds.FirstOrDefault(cloud => IsSame(cloud, provider, email));
            }
        }

        /// <summary>
        /// Takes the account of the cloud out of the list. False when it was not in it.
        /// </summary>
        public bool RemoveCloud(IMyCloud cloud)
        {
            if (cloud == null)
            {
                return false;
            }

            int removed;
            lock (clouds)
            {
                removed = clouds.RemoveAll(item => IsSame(item, cloud.CloudProvider, cloud.Email));
                if (removed > 0)
                {
                    Save();
                }
            }

            if (removed > 0)
            {
                OnCloudListChanged(cloud, CloudManagerListChangedEventArgs.ListChangedType.Removed);
            }

            return removed > 0;
        }

        /// <summary>
        /// Puts a cloud that has just signed in into the list, in place of an earlier cloud of
        /// the same account.
        /// </summary>
        internal void AddCloud(MyCloud cloud)
        {
            lock (clouds)
            {
                clouds.RemoveAll(item => IsSame(item, cloud.CloudProvider, cloud.Email));
                clouds.Add(cloud);
                Save();
            }

            OnCloudListChanged(cloud, CloudManagerListChangedEventArgs.ListChangedType.OnlineUserSignIn);
        }

        private static bool IsSame(IMyCloud cloud, CloudStorageProvider provider, string email)
        {
            return cloud.CloudProvider == provider && string.Equals(cloud.Email, email, StringComparison.OrdinalIgnoreCase);
        }

        private void Save()
        {
            XmlStore.Save(filePath, clouds.Select(cloud => new CloudAccountInfo
            {
                Provider = cloud.CloudProvider,
                Email = cloud.Email,
                Token = cloud.Token
            }).ToList());
        }

        internal void OnCloudListChanged(IMyCloud cloud, CloudManagerListChangedEventArgs.ListChangedType type)
        {
            EventHandler<CloudManagerListChangedEventArgs> handler = CloudListChanged;
            if (handler != null)
            {
                handler(this, new CloudManagerListChangedEventArgs(cloud.CloudProvider, cloud.Email, type));
            }
        }
    }

    public class CloudManagerListChangedEventArgs : EventArgs
    {
        /// <summary>
        /// OnlineUserSignIn: the account's sign-in state changed (it signed in, or signed out).
        /// Removed: the account left the list.
        /// </summary>
        public enum ListChangedType
        {
            OnlineUserSignIn,
            Removed
        }

        public CloudManagerListChangedEventArgs(CloudStorageProvider provider, string email, ListChangedType type)
        {
            Provider = provider;
            Email = email;
            Type = type;
        }

        public CloudStorageProvider Provider { get; private set; }

        public string Email { get; private set; }

        public ListChangedType Type { get; private set; }
    }
}
