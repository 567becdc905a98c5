using System;
using BackItUp.OnlineService;

namespace BIUCore.Cloud
{
    /// <summary>
    /// One cloud account of the user: bound to an account by SetToken, unbound by SignOut.
    /// </summary>
    public interface IMyCloud
    {
        CloudStorageProvider CloudProvider { get; }

        /// <summary>
        /// The account's e-mail address, empty until the cloud is bound to an account.
        /// </summary>
        string Email { get; }

        bool IsSignedIn { get; }

        /// <summary>
        /// Bytes in use on the account, 0 when not signed in.
        /// </summary>
        long UsedSpace { get; }

        /// <summary>
        /// The account's quota in bytes, 0 when not signed in.
        /// </summary>
        long TotalSize { get; }

        event CloudNotifyEventHandler Notify;

        /// <summary>
        /// Binds the cloud to an account: with the access token given, or else with the one the
        /// provider gives for the authorization code. The result arrives as a BindCloud Notify.
        /// </summary>
        void SetToken(string accessToken, string authorizationCode);

        void SignOut();
    }

    public delegate void CloudNotifyEventHandler(object sender, CloudNotifyEventArgs e);

    public enum CloudOperationType
    {
        BindCloud,
        SignOut
    }

    public class CloudOperationEventArgs : EventArgs
    {
        public CloudOperationEventArgs(bool isSucceeded)
        {
            IsSucceeded = isSucceeded;
        }

        public bool IsSucceeded { get; private set; }
    }

    public class CloudNotifyEventArgs : EventArgs
    {
        public CloudNotifyEventArgs(CloudOperationType optType, bool isSucceeded)
        {
            OptType = optType;
            EvtArgs = new CloudOperationEventArgs(isSucceeded);
        }

        public CloudOperationType OptType { get; private set; }

        public CloudOperationEventArgs EvtArgs { get; private set; }
    }
}
