// Stand-in for the backup engine: copies a plan's sources (a zip for a snapshot plan) into its folder in the
// target, or in its account's folder of the cloud stand-in, in the background, reporting through JobStatus.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BIUCore.Cloud;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Models;
using BIUCore.OnlineUploader;

namespace BIUCore.Manager
{
    internal sealed partial class JobRunner
    {
        private readonly UIJobManager manager;
        private readonly RestorePointManager restorePointManager;
        private readonly List<Action> stopCallbacks = new List<Action>();
        private readonly object sync = new object();
        private volatile bool isStopRequested;
        private bool isEnded;
        private Task task;

        public JobRunner(UIJobManager manager, BackupJob job, RestorePointManager restorePointManager)
        {
            this.manager = manager;
            this.Job = job;
            this.restorePointManager = restorePointManager;
        }

        public BackupJob Job { get; private set; }

        public void Start(Action onStarted)
        {
            this.Job.JobStatus.Reset();
            this.Job.JobStatus.IsRunning = true;
            this.task = Task.Run(() => this.Run(onStarted));
        }

        /// <summary>
        /// Asks the run to end; callback is called once it has. False when the run has already ended.
        /// </summary>
        public bool Stop(Action callback)
        {
            lock (this.sync)
            {
                if (this.isEnded)
                {
                    return false;
                }

                this.isStopRequested = true;
                if (callback != null)
                {
                    this.stopCallbacks.Add(callback);
                }

                this.Job.JobStatus.IsStopping = true;
            }

            return true;
        }

        public void Wait()
        {
            Task current = this.task;
            if (current != null && Task.CurrentId != current.Id)
            {
                current.Wait();
            }
        }

        private void Run(Action onStarted)
        {
            ErrorCode result = ErrorCode.Common_Failed;
            string message = null;
            try
            {
                if (onStarted != null)
                {
                    onStarted();
                }

                result = this.Job.JobTarget == JobTarget.OpticalDisk ? this.RunDisc() : this.RunFolder();
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            this.Job.Error = new JobError { ErrorCode = result, Message = message };
            this.Job.LastRunTime = DateTime.Now;

            List<Action> callbacks;
            lock (this.sync)
            {
                this.isEnded = true;
                callbacks = this.stopCallbacks.ToList();
            }

            this.manager.OnRunEnded(this);
            this.Job.JobStatus.IsStopping = false;
            this.Job.JobStatus.IsRunning = false;
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }

        /// <summary>
        /// A folder target (disk, network place, the cloud's local folder).
        /// </summary>
        private ErrorCode RunFolder()
        {
            string target = this.Job.JobTarget == JobTarget.Cloud ? CloudUploader.GetTargetFolder(this.Job) : this.Job.TargetPath;
            if (this.Job.JobTarget == JobTarget.Cloud)
            {
                // Null when the plan's account is not signed in here.
                if (target == null)
                {
                    return ErrorCode.Common_TargetNotFound;
                }
            }
            else if (string.IsNullOrEmpty(target) || !Directory.Exists(target))
            {
                // A target folder whose root (the drive, the share) is there is made; one whose root is gone is asked for.
                string root = string.IsNullOrEmpty(target) ? string.Empty : Path.GetPathRoot(target);
                if (root.Length > 0 && Directory.Exists(root))
                {
                    Directory.CreateDirectory(target);
                }
                else
                {
                    MissingBackupTargetDialogActionUtility utility = new MissingBackupTargetDialogActionUtility(this.Job, target);
                    this.manager.RaiseShowDialog(new ShowDialogEventArgs(ActionType.Sync, ActionEvent.Common_ShowMissingBackupTargetDialog, utility));
                    if (string.IsNullOrEmpty(utility.UserSelectedNewFolder) || !Directory.Exists(utility.UserSelectedNewFolder))
                    {
                        return ErrorCode.Common_TargetNotFound;
                    }

                    target = utility.UserSelectedNewFolder;
                    this.Job.TargetPath = target;
                }
            }

            string fullTarget = Path.GetFullPath(target);
            bool isSourceMissing;
            List<SourceFile> files = this.CollectFiles(out isSourceMissing);
            long totalSize = this.Job.JobStatus.TotalSize;

            if (this.Job.JobTarget == JobTarget.Cloud)
            {
                IMyCloud cloud = CloudUploader.FindCloud(this.Job);
                if (cloud.TotalSize - cloud.UsedSpace < totalSize)
                {
                    this.manager.RaiseShowDialog(new ShowDialogEventArgs(ActionType.Async, ActionEvent.Common_ShowDialog, new CommonDialogActionUtility(ErrorCode.cloud_not_enough_space, this.Job)));
                    return ErrorCode.cloud_not_enough_space;
                }
            }
            else if (!new Uri(fullTarget).IsUnc)
            {
                long missingSize = totalSize - new DriveInfo(Path.GetPathRoot(fullTarget)).AvailableFreeSpace;
                if (missingSize > 0)
                {
                    ODDBackupActionUtility utility = new ODDBackupActionUtility { ODDJob = this.Job, Messages = new ActionMessages(string.Empty, missingSize.ToString()) };
                    this.manager.RaiseShowDialog(new ShowDialogEventArgs(ActionType.Sync, ActionEvent.Common_ShowNotEnoughSpaceDialog, utility));
                    return ErrorCode.Common_NotEnoughSpace;
                }
            }

            // The plan's own folder, made by its first run in this target: its name, or the next free "name (2)".
            if (string.IsNullOrEmpty(this.Job.DataPath) || !string.Equals(Path.GetDirectoryName(this.Job.DataPath), fullTarget.TrimEnd(Path.DirectorySeparatorChar)))
            {
                string name = GetSafeName(this.Job.JobName);
                string dataPath = Path.Combine(fullTarget, name);
                for (int i = 2; Directory.Exists(dataPath) || File.Exists(dataPath); i++)
                {
                    dataPath = Path.Combine(fullTarget, name + " (" + i + ")");
                }

                this.Job.DataPath = dataPath;
            }

            string writtenPath = this.WriteData(files, this.Job.DataPath);
            // A stopped run is no failure: it leaves no error and no restore point.
            if (writtenPath == null)
            {
                return ErrorCode.Common_None;
            }

            this.AddRestorePoint(writtenPath);
            return isSourceMissing ? ErrorCode.Common_SourceNotFound : ErrorCode.Common_None;
        }

        /// <summary>
        /// Writes the files into folder, made when missing: a new zip in it for a snapshot plan,
        /// else a copy. Gives the path written, or null when stopped.
        /// </summary>
        private string WriteData(List<SourceFile> files, string folder)
        {
            Directory.CreateDirectory(folder);
            return this.Job.IsSnapshotBackup
                ? this.WriteArchive(files, Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip"))
                : this.WriteCopy(files, folder);
        }

        /// <summary>
        /// Copies the files under folder; null when stopped.
        /// </summary>
        private string WriteCopy(List<SourceFile> files, string folder)
        {
            Progress progress = new Progress(this.Job.JobStatus);
            foreach (SourceFile file in files)
            {
                if (this.isStopRequested)
                {
                    return null;
                }

                string destination = Path.Combine(folder, file.RelativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file.FullPath, destination, true);
                progress.Add(file.Size);
            }

            return folder;
        }

        /// <summary>
        /// Writes the files into a new zip; null (and no zip left) when stopped.
        /// </summary>
        private string WriteArchive(List<SourceFile> files, string zipPath)
        {
            CompressionLevel level = this.Job.Option == null || !this.Job.Option.IsArchive || this.Job.Option.CompressLevel == CompressLevel.level_store
                ? CompressionLevel.NoCompression
                : this.Job.Option.CompressLevel == CompressLevel.level_fast ? CompressionLevel.Fastest : CompressionLevel.Optimal;
            Progress progress = new Progress(this.Job.JobStatus);
            bool isStopped = false;
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (SourceFile file in files)
                {
                    if (this.isStopRequested)
                    {
                        isStopped = true;
                        break;
                    }

                    archive.CreateEntryFromFile(file.FullPath, file.RelativePath.Replace(Path.DirectorySeparatorChar, '/'), level);
                    progress.Add(file.Size);
                }
            }

            if (isStopped)
            {
                File.Delete(zipPath);
                return null;
            }

            return zipPath;
        }

        private void AddRestorePoint(string dataPath)
        {
            this.restorePointManager.AddRestorePoint(new RestorePoint
            {
                JobId = this.Job.JobId,
                JobName = this.Job.JobName,
                Time = DateTime.Now,
                DataPath = dataPath,
                FileCount = this.Job.JobStatus.TotalCount,
                TotalSize = this.Job.JobStatus.TotalSize
            });
        }

        /// <summary>
        /// The files of the plan's sources, each with its path under the source's own name; their
        /// count and size go to the plan's status.
        /// </summary>
        private List<SourceFile> CollectFiles(out bool isSourceMissing)
        {
            isSourceMissing = false;
            List<SourceFile> files = new List<SourceFile>();
            foreach (BackupSource source in this.Job.SourceList ?? new List<BackupSource>())
            {
                string path = source.SourcePath;
                if (File.Exists(path))
                {
                    files.Add(new SourceFile(path, Path.GetFileName(path)));
                }
                else if (Directory.Exists(path))
                {
                    string root = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                    string name = Path.GetFileName(root);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = GetSafeName(root);
                    }

                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        files.Add(new SourceFile(file, Path.Combine(name, file.Substring(root.Length + 1))));
                    }
                }
                else
                {
                    isSourceMissing = true;
                }
            }

            this.Job.JobStatus.TotalSize = files.Sum(f => f.Size);
            this.Job.JobStatus.RemainingSize = this.Job.JobStatus.TotalSize;
            this.Job.JobStatus.TotalCount = files.Count;
            return files;
        }

        private static string GetSafeName(string name)
        {
            string safe = new string((name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' || c == '\\' || c == '/' ? '_' : c).ToArray()).Trim();
            return string.IsNullOrEmpty(safe) ? "Backup" : safe;
        }

        private sealed class SourceFile
        {
            public SourceFile(string fullPath, string relativePath)
            {
                this.FullPath = fullPath;
                this.RelativePath = relativePath;
                this.Size = new FileInfo(fullPath).Length;
            }

            public string FullPath { get; private set; }

            public string RelativePath { get; private set; }

            public long Size { get; private set; }
        }

        /// <summary>
        /// Reports the files done so far: count, percent, bytes left and the seconds left at the rate so far.
        /// </summary>
        private sealed class Progress
        {
            private readonly JobStatus status;
            private readonly Stopwatch watch = Stopwatch.StartNew();
            private long doneSize;

            public Progress(JobStatus status)
            {
                this.status = status;
            }

            public void Add(long size)
            {
                this.doneSize += size;
                this.status.FinishedCount++;
                this.status.RemainingSize = this.status.TotalSize - this.doneSize;
                this.status.RemainingTime = this.doneSize > 0 ? this.watch.Elapsed.TotalSeconds * this.status.RemainingSize / this.doneSize : 0;
                this.status.Progress = this.status.TotalSize > 0
                    ? (int)(this.doneSize * 100 / this.status.TotalSize)
                    : this.status.FinishedCount * 100 / Math.Max(1, this.status.TotalCount);
            }
        }
    }
}
