using System;
using System.Xml.Serialization;
using BIUCore.Error;

namespace BIUCore.Models
{
    /// <summary>
    /// A plan. The manager keeps its plans as a list of these and writes them with XmlSerializer.
    /// </summary>
    [XmlInclude(typeof(BackupJob))]
    [XmlInclude(typeof(SyncJob))]
    public partial class Job
    {
        public Job()
        {
            this.JobId = Guid.NewGuid().ToString();
            this.JobScheduleOption = new JobScheduleOption();
            this.JobStatus = new JobStatus(this);
            this.Error = new JobError();
        }

        public string JobId { get; set; }

        public JobType Type { get; set; }

        public string JobName { get; set; }

        public bool IsActived { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime LastRunTime { get; set; }

        public JobScheduleOption JobScheduleOption { get; set; }

        /// <summary>
        /// The last error of a run; Common_None when the last run went fine.
        /// </summary>
        public JobError Error { get; set; }

        [XmlIgnore]
        public JobStatus JobStatus { get; private set; }

        /// <summary>
        /// A new plan of the given type with all its parts set, active and scheduled manually.
        /// </summary>
        public static Job CreateNewJob(JobType type)
        {
            Job job;
            switch (type)
            {
                case JobType.Backup:
                case JobType.Snapshot:
                    job = new BackupJob();
                    break;
                case JobType.Sync:
                    job = new SyncJob();
                    break;
                default:
                    return null;
            }

            job.Type = type;
            if (type == JobType.Snapshot)
            {
                ((BackupJob)job).ExtendJobTarget.IsCopyBackup = false;
            }

            job.IsActived = true;
            job.CreateTime = DateTime.Now;
            job.JobScheduleOption.ScheduleType = JobScheduleType.Manually;
            return job;
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}, {2}]", this.JobName, this.Type, this.JobId);
        }
    }

    public partial class SyncJob : Job
    {
        public SyncJob()
        {
            this.Type = JobType.Sync;
        }
    }
}
