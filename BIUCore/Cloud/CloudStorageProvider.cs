namespace BackItUp.OnlineService
{
    /// <summary>
    /// The cloud services an account belongs to. Ellemex is the vendor's own storage
    /// (DataManager.MyCloudInstance).
    /// </summary>
    public enum CloudStorageProvider
    {
        None,
        Dropbox,
        GoogleDrive,
        OneDrive,
        Ellemex
    }
}
