using BIUCore.Models;

namespace BackItUp.Infrastructure.Navigation
{
    /// <summary>
    /// The plan the backup wizard works on, carried from step to step in the navigation parameters:
    /// OriginalJob is the plan (new or edited), TempJob the choices made so far; the IsCached flags tell
    /// a step that it was visited before and its choices are in TempJob.
    /// </summary>
    public partial class BackupNaviInfo
    {
        public bool IsCreateNew { get; set; }

        public BackupJob OriginalJob { get; set; }

        public BackupJob TempJob { get; set; }

        public bool IsCachedSourcePage { get; set; }

        public bool IsCachedTargetPage { get; set; }

        public bool IsCachedOptionPage { get; set; }

        /// <summary>
        /// Bytes of the sources chosen, as the sources step counted them.
        /// </summary>
        public long TotalSizeToBackup { get; set; }
    }
}
