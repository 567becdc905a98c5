namespace BIUCore.Cloud
{
    /// <summary>
    /// Questions asked of a cloud that may be null.
    /// </summary>
    public static class CloudExtension
    {
        public static string GetEmail(this IMyCloud cloud)
        {
            return cloud == null ? string.Empty : (cloud.Email ?? string.Empty);
        }

        public static bool IsLogedIn(this IMyCloud cloud)
        {
            return cloud != null && cloud.IsSignedIn;
        }
    }
}
