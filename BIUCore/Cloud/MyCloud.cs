using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using BIUCore.DataModel;
using OnlineService.Interface;
using OnlineService.Models;

namespace BIUCore.Cloud
{
    public class MyCloud : IMyCloud
    {
        private string token;

        /// <summary>
        /// A cloud of the provider for the account e-mail, not signed in until SetToken binds it.
        /// </summary>
        public MyCloud(CloudStorageProvider provider, string email)
        {
            CloudProvider = provider;
            Email = email ?? string.Empty;
        }

        /// <summary>
        /// A saved account of CloudManager, signed in with its saved token.
        /// </summary>
        internal MyCloud(CloudAccountInfo info)
            : this(info.Provider, info.Email)
        {
            token = info.Token;
        }

        public event CloudNotifyEventHandler Notify;

        public CloudStorageProvider CloudProvider { get; private set; }

        public string Email { get; private set; }

        public bool IsSignedIn
        {
            get { return !string.IsNullOrEmpty(token); }
        }

        /// <summary>
        /// The signed-in user, or null.
        /// </summary>
        public User User
        {
            get { return IsSignedIn ? Service.GetUser(CloudProvider.ToString(), token) : null; }
        }

        /// <summary>
        /// The signed-in account's quota, or null.
        /// </summary>
        public Subscription Subscription
        {
            get { return IsSignedIn ? Service.GetSubscription(CloudProvider.ToString(), token) : null; }
        }

        /// <summary>
        /// Pro features come with a paid plan of the signed-in account.
        /// </summary>
        public bool IsProFeatureEnable
        {
            get
            {
                Subscription subscription = Subscription;
                return subscription != null && subscription.IsPaid;
            }
        }

        public long UsedSpace
        {
            get
            {
                Subscription subscription = Subscription;
                return subscription == null ? 0 : subscription.UsedSpace.GetValueOrDefault();
            }
        }

        public long TotalSize
        {
            get
            {
                Subscription subscription = Subscription;
                return subscription == null ? 0 : subscription.TotalSpace.GetValueOrDefault();
            }
        }

        internal string Token
        {
            get { return token; }
        }

        private static ICloudService Service
        {
            get { return CloudStandIn.Instance; }
        }

        /// <summary>
        /// A failed exchange leaves the cloud as it was and reports BindCloud unsucceeded.
        /// </summary>
        public void SetToken(string accessToken, string authorizationCode)
        {
            string newToken = string.IsNullOrEmpty(accessToken)
                ? Service.RedeemCode(CloudProvider.ToString(), authorizationCode)
                : accessToken;
            User user = string.IsNullOrEmpty(newToken) ? null : Service.GetUser(CloudProvider.ToString(), newToken);
            if (user != null)
            {
                token = newToken;
                Email = user.Email;
                CloudManager.Instance.AddCloud(this);
            }

            OnNotify(CloudOperationType.BindCloud, user != null);
        }

        /// <summary>
        /// Leaves the account list and gives up the token; the change of sign-in state is told
        /// to the readers of CloudListChanged.
        /// </summary>
        public void SignOut()
        {
            CloudManager.Instance.RemoveCloud(this);
            if (IsSignedIn)
            {
                Service.RevokeToken(CloudProvider.ToString(), token);
                token = null;
                CloudManager.Instance.OnCloudListChanged(this, CloudManagerListChangedEventArgs.ListChangedType.OnlineUserSignIn);
            }

            OnNotify(CloudOperationType.SignOut, true);
        }

        private void OnNotify(CloudOperationType type, bool isSucceeded)
        {
            CloudNotifyEventHandler handler = Notify;
            if (handler != null)
            {
                handler(this, new CloudNotifyEventArgs(type, isSucceeded));
            }
        }
    }
}
