using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Models;

namespace BIUCore.Manager
{
    /// <summary>
    /// What Plans.xml holds: the plans and the id of the default plan.
    /// </summary>
    public class PlanStore
    {
        public string DefaultJobId { get; set; }

        public List<BackupJob> Jobs { get; set; }
    }

    /// <summary>
    /// The plan manager: keeps the plans in Plans.xml in the data folder, the default plan, and
    /// starts and stops runs (see JobRunner), by hand or at the plans' scheduled times.
    /// </summary>
    public partial class UIJobManager
    {
        private const string FileName = "Plans.xml";
        private const string DefaultJobNameBase = "My Backup";
        private readonly object sync = new object();
        private readonly string filePath;
        private readonly RestorePointManager restorePointManager;
        private readonly List<BackupJob> jobs;
        private readonly List<BackupJob> waitingJobs = new List<BackupJob>();
        private BackupJob defaultJob;
        private JobRunner runner;
        private bool isClosed;

        public UIJobManager(string dataFolder, RestorePointManager restorePointManager)
        {
            this.filePath = Path.Combine(dataFolder, FileName);
            this.restorePointManager = restorePointManager;
            PlanStore store = XmlStore.Load<PlanStore>(this.filePath);
            this.jobs = store != null && store.Jobs != null ? store.Jobs : new List<BackupJob>();
            if (store != null)
            {
                this.defaultJob = this.jobs.FirstOrDefault(j => j.JobId == store.DefaultJobId);
            }

            foreach (BackupJob job in this.jobs)
            {
                job.JobStatus.RefreshState();
            }

            this.StartSchedule();
        }

        /// <summary>
        /// The manager's requests for a dialog. Sync requests are answered through ResultCode
        /// when the handlers return.
        /// </summary>
        public event EventHandler<ShowDialogEventArgs> ShowDialog;

        public IEnumerable<BackupJob> BackupJobList
        {
            get
            {
                lock (this.sync)
                {
                    return this.jobs.ToList();
                }
            }
        }

        /// <summary>
        /// The plans in the order the list shows them: the default plan first, then by name.
        /// </summary>
        public IEnumerable<BackupJob> SortedBackupJobList
        {
            get
            {
                lock (this.sync)
                {
                    return this.jobs
                        .OrderBy(j => j == this.defaultJob ? 0 : 1)
                        .ThenBy(j => j.JobName, StringComparer.CurrentCultureIgnoreCase)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// The default plan. It stays set to a deleted plan until SetDefaultBackupJob is called,
        /// so the caller can see that the plan it deleted was the default.
        /// </summary>
        public BackupJob DefaultBackupJob
        {
            get { return this.defaultJob; }
        }

        /// <summary>
        /// The plan being run, or null.
        /// </summary>
        public BackupJob RunningJob
        {
            get
            {
                JobRunner current = this.runner;
                return current != null ? current.Job : null;
            }
        }

        public void SetDefaultBackupJob(BackupJob job)
        {
            lock (this.sync)
            {
                this.defaultJob = job;
                this.Save();
            }
        }

        /// <summary>
        /// The plan's name if no other plan has it, else the name followed by the first free
        /// number, e.g. "My Backup (2)". A plan without a name starts from "My Backup".
        /// </summary>
        public string GetUniqueJobName(BackupJob job)
        {
            string baseName = job == null || string.IsNullOrEmpty(job.JobName) ? DefaultJobNameBase : job.JobName;
            lock (this.sync)
            {
                string name = baseName;
                for (int i = 2; this.IsNameTaken(name, job); i++)
                {
                    name = string.Format("{0} ({1})", baseName, i);
                }

                return name;
            }
        }

        /// <summary>
        /// Adds a new plan; the first plan added while there is no default (or the default was
        /// deleted) becomes the default.
        /// </summary>
        public ErrorCode AddBackupJob(BackupJob job)
        {
            if (job == null)
            {
                return ErrorCode.Common_Failed;
            }

            lock (this.sync)
            {
                if (this.jobs.Any(j => j.JobId == job.JobId))
                {
                    return ErrorCode.Common_Failed;
                }

                if (string.IsNullOrEmpty(job.JobName))
                {
                    job.JobName = this.GetUniqueJobName(job);
                }

                this.jobs.Add(job);
                if (this.defaultJob == null || !this.jobs.Contains(this.defaultJob))
                {
                    this.defaultJob = job;
                }

                this.Save();
            }

            job.JobStatus.RefreshState();
            return ErrorCode.Successful;
        }

        /// <summary>
        /// Stores the changes made to a plan the manager holds.
        /// </summary>
        public bool UpdateJob(BackupJob job)
        {
            if (job == null)
            {
                return false;
            }

            lock (this.sync)
            {
                int index = this.jobs.FindIndex(j => j.JobId == job.JobId);
                if (index < 0)
                {
                    return false;
                }

                if (this.defaultJob == this.jobs[index])
                {
                    this.defaultJob = job;
                }

                this.jobs[index] = job;
                this.Save();
            }

            job.JobStatus.RefreshState();
            return true;
        }

        /// <summary>
        /// Removes the plan; a run of it is stopped first. Restore points and data are the
        /// RestorePointManager's.
        /// </summary>
        public ErrorCode DeleteBackupJob(BackupJob job)
        {
            if (job == null)
            {
                return ErrorCode.Common_Failed;
            }

            this.ForceStop(job, null);
            JobRunner current = this.runner;
            if (current != null && current.Job == job)
            {
                current.Wait();
            }

            lock (this.sync)
            {
                if (this.jobs.RemoveAll(j => j.JobId == job.JobId) == 0)
                {
                    return ErrorCode.Common_JobNotFound;
                }

                this.Save();
            }

            return ErrorCode.Successful;
        }

        public void ActiveJob(BackupJob job)
        {
            this.SetActived(job, true);
        }

        public void DeactiveJob(BackupJob job)
        {
            this.SetActived(job, false);
        }

        /// <summary>
        /// Starts the plan now, in the background, and calls onStarted once it runs. When another
        /// plan is running, the plan waits its turn (as SetTempAbortJob).
        /// </summary>
        public void ForceStart(BackupJob job, Action onStarted = null)
        {
            if (job == null)
            {
                return;
            }

            lock (this.sync)
            {
                if (this.isClosed)
                {
                    return;
                }

                if (this.runner != null)
                {
                    if (this.runner.Job != job && !this.waitingJobs.Contains(job))
                    {
                        this.waitingJobs.Add(job);
                    }

                    return;
                }

                this.runner = new JobRunner(this, job, this.restorePointManager);
            }

            this.runner.Start(onStarted);
        }

        /// <summary>
        /// Keeps the plan to be started when the running plan has ended (at once when none runs).
        /// </summary>
        public void SetTempAbortJob(BackupJob job)
        {
            this.ForceStart(job);
        }

        /// <summary>
        /// Ends the plan's run (or takes it off the waiting list), then calls callback: after the
        /// run has ended, or at once when the plan was not running.
        /// </summary>
        public void ForceStop(Job job, Action callback)
        {
            JobRunner current;
            lock (this.sync)
            {
                this.waitingJobs.Remove(job as BackupJob);
                current = this.runner;
            }

            if (current != null && current.Job == job && current.Stop(callback))
            {
                return;
            }

            if (callback != null)
            {
                callback();
            }
        }

        internal void RaiseShowDialog(ShowDialogEventArgs e)
        {
            EventHandler<ShowDialogEventArgs> handler = this.ShowDialog;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Called by the runner when its run has ended: stores the plan's result and starts the
        /// next waiting plan.
        /// </summary>
        internal void OnRunEnded(JobRunner ended)
        {
            BackupJob next = null;
            lock (this.sync)
            {
                if (this.runner == ended)
                {
                    this.runner = null;
                }

                if (this.jobs.Contains(ended.Job))
                {
                    this.Save();
                }

                if (this.waitingJobs.Count > 0 && !this.isClosed)
                {
                    next = this.waitingJobs[0];
                    this.waitingJobs.RemoveAt(0);
                }
            }

            if (next != null)
            {
                this.ForceStart(next);
            }
        }

        /// <summary>
        /// Stops the running plan and drops the waiting ones; used when the data folder changes.
        /// </summary>
        internal void Close()
        {
            JobRunner current;
            lock (this.sync)
            {
                this.isClosed = true;
                this.waitingJobs.Clear();
                this.StopSchedule();
                current = this.runner;
            }

            if (current != null)
            {
                current.Stop(null);
                current.Wait();
            }
        }

        private void SetActived(BackupJob job, bool isActived)
        {
            if (job == null)
            {
                return;
            }

            lock (this.sync)
            {
                job.IsActived = isActived;
                if (this.jobs.Contains(job))
                {
                    this.Save();
                }
            }

            job.JobStatus.RefreshState();
        }

        private bool IsNameTaken(string name, BackupJob job)
        {
            return this.jobs.Any(j => (job == null || j.JobId != job.JobId) && string.Equals(j.JobName, name, StringComparison.CurrentCultureIgnoreCase));
        }

        private void Save()
        {
            lock (this.sync)
            {
                PlanStore store = new PlanStore
                {
                    DefaultJobId = this.defaultJob != null && this.jobs.Contains(this.defaultJob) ? this.defaultJob.JobId : null,
                    Jobs = this.jobs
                };
                XmlStore.Save(this.filePath, store);
            }
        }
    }
}
