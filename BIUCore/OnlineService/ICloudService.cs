using OnlineService.Models;

namespace OnlineService.Interface
{
    /// <summary>
    /// What the application asks of a cloud provider once the user has signed in on its page.
    /// Providers are named as CloudStorageProvider names.
    /// </summary>
    public interface ICloudService
    {
        /// <summary>
        /// Exchanges a sign-in page's authorization code for an access token; null when the code
        /// is unknown, used or of another provider.
        /// </summary>
        string RedeemCode(string provider, string code);

        /// <summary>
        /// The account of an access token, or null when the token is not valid.
        /// </summary>
        User GetUser(string provider, string token);

        /// <summary>
        /// The quota of the account of an access token, or null when the token is not valid.
        /// </summary>
        Subscription GetSubscription(string provider, string token);

        void RevokeToken(string provider, string token);
    }
}
