using System.Linq;
using BackItUp.OnlineService;
using BIUCore.Cloud;

namespace BIUCore
{
    public static partial class DataManager
    {
        private static readonly object cloudSync = new object();
        private static MyCloud myCloud;

        /// <summary>
        /// The account of the vendor's own storage: the saved one, or one not signed in yet.
        /// </summary>
        public static MyCloud MyCloudInstance
        {
            get
            {
                lock (cloudSync)
                {
                    if (myCloud == null)
                    {
                        myCloud = CloudManager.Instance.CloudList.FirstOrDefault(cloud => cloud.CloudProvider == CloudStorageProvider.Ellemex) as MyCloud
                            ?? new MyCloud(CloudStorageProvider.Ellemex, string.Empty);
                    }

                    return myCloud;
                }
            }
        }
    }
}
