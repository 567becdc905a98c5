using BIUCore.Models;

namespace BackItUp.Infrastructure.Models
{
    /// <summary>
    /// What the upgrade page is told: where the request came from and the plan settings that need the upgrade.
    /// </summary>
    public partial class UpgradeSettingInfo
    {
        public enum JobCreator
        {
            Home,
            Job,
            Backup,
            Sync,
            TargetSelection
        }

        public enum Conditions
        {
            None,
            Cloud,
            BackupSizeOver
        }

        public string EventName { get; set; }

        public JobCreator Creator { get; set; }

        public Conditions Condition { get; set; }

        public JobScheduleType ScheduleType { get; set; }

        public JobTarget Target { get; set; }

        public bool IsEncryption { get; set; }

        public CompressLevel CompressionType { get; set; }
    }
}
