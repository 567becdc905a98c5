using BackItUp.OnlineService;

namespace BIUCore.DataModel
{
    /// <summary>
    /// A signed-in cloud account as CloudManager keeps it between runs.
    /// </summary>
    public class CloudAccountInfo
    {
        public CloudStorageProvider Provider { get; set; }

        public string Email { get; set; }

        public string Token { get; set; }
    }
}
