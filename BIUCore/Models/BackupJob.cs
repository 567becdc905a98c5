using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BIUCore.Models
{
    public partial class BackupJob : Job
    {
        public BackupJob()
        {
            // CreateNewJob overwrites this with Snapshot for snapshot plans, which are also
            // BackupJob objects.
            this.Type = JobType.Backup;
            // The parts are built here so a new plan never holds null ones. XmlSerializer calls
            // this constructor before reading, so parts missing from the file keep these defaults.
            this.Option = new BackupOption();
            this.ExtendJobTarget = new ExtendJobTarget();
            this.SourceList = new List<BackupSource>();
            this.TargetPath = string.Empty;
        }

        public List<BackupSource> SourceList { get; set; }

        /// <summary>
        /// Defaults to NONE. Comparisons match every alias of a value, so JobTarget.Online equals
        /// JobTarget.Cloud.
        /// </summary>
        public JobTarget JobTarget { get; set; }

        public ExtendJobTarget ExtendJobTarget { get; set; }

        public BackupOption Option { get; set; }

        /// <summary>
        /// The folder (or drive) the plan writes to.
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// The folder in the target the runner writes this plan's data to; set at the first run.
        /// </summary>
        public string DataPath { get; set; }

        /// <summary>
        /// The root of the disk that holds TargetPath, filled by FillTargetPathLogicalDiskInfo.
        /// </summary>
        public string TargetLogicalDisk { get; set; }

        /// <summary>
        /// A snapshot plan writes one archive a run; a copy plan mirrors the files.
        /// </summary>
        public bool IsSnapshotBackup
        {
            // A null ExtendJobTarget counts as a copy plan. The ExtendJobTarget constructor also
            // makes copy the default, so only plans made as Snapshot by CreateNewJob start as
            // snapshot.
            get { return this.ExtendJobTarget != null && !this.ExtendJobTarget.IsCopyBackup; }
        }

        public static void FillSourceFileLogicalDiskInfo(BackupJob job)
        {
            // A null plan or source list leaves nothing to fill; an empty list does nothing.
            if (job == null || job.SourceList == null)
            {
                return;
            }

            foreach (BackupSource source in job.SourceList)
            {
                // Overwrites each source's disk. A source with an empty or unusable path gets an
                // empty string.
                source.LogicalDisk = GetLogicalDisk(source.SourcePath);
            }
        }

        public static void FillTargetPathLogicalDiskInfo(BackupJob job)
        {
            if (job == null)
            {
                return;
            }

            job.TargetLogicalDisk = GetLogicalDisk(job.TargetPath);
        }

        /// <summary>
        /// For example "C:\Data\Photos" gives "C:\" and "\\server\share\x" gives "\\server\share".
        /// A relative path is first resolved against the current directory.
        /// </summary>
        private static string GetLogicalDisk(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // GetFullPath throws on bad characters, unsupported formats or overlong paths. Any
            // failure gives an empty string, so one bad path never stops the fill.
            try
            {
                return Path.GetPathRoot(Path.GetFullPath(path));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Text for logs, one fact per line. Of the password only the flag is written, never the
        /// value.
        /// </summary>
        public string GetInformation()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Name: {0}", this.JobName).AppendLine();
            sb.AppendFormat("Id: {0}", this.JobId).AppendLine();
            // Enum names with aliases may print as any alias of their value, not only the first
            // one listed.
            sb.AppendFormat("Type: {0}, {1}", this.Type, this.IsSnapshotBackup ? "snapshot" : "copy").AppendLine();
            sb.AppendFormat("Active: {0}", this.IsActived).AppendLine();
            sb.AppendFormat("Target: {0} {1} ({2})", this.JobTarget, this.TargetPath, this.TargetLogicalDisk).AppendLine();
            // The online target is written only for cloud plans.
            if (this.ExtendJobTarget != null && this.JobTarget == JobTarget.Cloud)
            {
                sb.AppendFormat("Online target: {0}", this.ExtendJobTarget.OnlineTarget).AppendLine();
            }

            if (this.JobScheduleOption != null)
            {
                sb.AppendFormat("Schedule: {0}", this.JobScheduleOption.ScheduleType).AppendLine();
            }

            if (this.Option != null)
            {
                sb.AppendFormat("Compress: {0}, archive: {1}, password: {2}", this.Option.CompressLevel, this.Option.IsArchive, this.Option.IsNeedPassword).AppendLine();
            }

            if (this.SourceList != null)
            {
                foreach (BackupSource source in this.SourceList)
                {
                    sb.AppendFormat("Source: {0} ({1})", source.SourcePath, source.LogicalDisk).AppendLine();
                }
            }

            return sb.ToString();
        }
    }

    public partial class BackupSource
    {
        public string SourcePath { get; set; }

        public MediaType SourceFilter { get; set; }

        /// <summary>
        /// The root of the disk that holds SourcePath, filled by FillSourceFileLogicalDiskInfo.
        /// </summary>
        public string LogicalDisk { get; set; }
    }

    public partial class BackupOption
    {
        public BackupOption()
        {
            // New plans start at level_store, the lowest value of the enum.
            this.CompressLevel = CompressLevel.level_store;
            this.OnlineUserEmail = string.Empty;
        }

        public bool IsArchive { get; set; }

        public CompressLevel CompressLevel { get; set; }

        public bool IsNeedPassword { get; set; }

        public string Password { get; set; }

        public string OnlineUserEmail { get; set; }
    }

    public partial class ExtendJobTarget
    {
        public ExtendJobTarget()
        {
            // A plan is a copy plan unless CreateNewJob makes it as Snapshot.
            this.IsCopyBackup = true;
        }

        public bool IsCopyBackup { get; set; }

        public OnlineTarget OnlineTarget { get; set; }
    }

    public partial class JobScheduleOption
    {
        public JobScheduleType ScheduleType { get; set; }

        public ScheduleDaily Daily { get; set; }

        public ScheduleWeekly Weekly { get; set; }

        public ScheduleMonthly Monthly { get; set; }
    }

    public partial class ScheduleDaily
    {
        public DateTime StartTime { get; set; }
    }

    public partial class ScheduleWeekly
    {
        public DateTime StartTime { get; set; }

        public DayOfWeek DayOfWeek { get; set; }
    }

    public partial class ScheduleMonthly
    {
        public DateTime StartTime { get; set; }

        public MonthlyMode MonthlyMode { get; set; }

        /// <summary>
        /// The day in the month; -1 is the last day.
        /// </summary>
        public int NthDayOfMonth { get; set; }

        /// <summary>
        /// First until the week-day mode sets it: a plan is only saved with a week the enum names.
        /// </summary>
        public WeekOfMonth NthWeekOfMonth { get; set; } = WeekOfMonth.First;

        public DayOfWeek DayOfWeek { get; set; }
    }
}
