/*
 * Tests the backup plan manager reached through DataManager.UIJobManagerInstance: naming,
 * ordering, the default plan, activation, schedules, runs, cancelling, missing targets and
 * reloading. Each test instance gets its own temporary root, and setting the static
 * DataManager.DataFolder to a folder under it gives the manager and
 * DataManager.RestorePointManager fresh state for that test. Dispose clears the data folder and
 * deletes the root. The state is static, so the Core collection keeps these tests from running in
 * parallel. Runs start through ForceStart or RunDueJobs and finish in the background, so tests
 * call WaitForEnd before they check errors, copied files and restore points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Manager;
using BIUCore.Models;
using Xunit;

namespace BIUCore.Tests
{
    /// <summary>
    /// Every test in this collection swaps the static DataManager.DataFolder, so xUnit must not run
    /// them alongside each other or alongside other collections.
    /// </summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    /// <summary>
    /// The plan manager as the module calls it (DataManager.UIJobManagerInstance), each test with
    /// its own data folder.
    /// </summary>
    [Collection("Core")]
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// The GUID-named root under the temp path holds the data folder and every source and
        /// target that MakeFolder creates.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "h3-core-" + Guid.NewGuid().ToString("N"));

        public CoreTests()
        {
            // Pointing the data folder here gives this test an empty plan list.
            // PlansAndDefaultSurviveAReload sets the same path again to force a reload from what
            // was saved.
            DataManager.DataFolder = Path.Combine(this.root, "data");
        }

        public void Dispose()
        {
            // The data folder is cleared first, then the whole tree is removed with its data,
            // sources and targets.
            DataManager.DataFolder = null;
            Directory.Delete(this.root, true);
        }

        /// <summary>
        /// A target whose drive is not there: no root here, on any system.
        /// </summary>
        private const string UnpluggedDrive = @"Q:\unplugged";

        /// <summary>
        /// The property is read on every use, not cached, so it always returns the instance
        /// DataManager holds for the current data folder.
        /// </summary>
        private static UIJobManager Manager
        {
            get { return DataManager.UIJobManagerInstance; }
        }

        /// <summary>
        /// What the wizard does for a new plan: a fresh job, a unique name, then AddBackupJob.
        /// </summary>
        private BackupJob AddPlan(string name, string target = null, params string[] sources)
        {
            BackupJob job = Job.CreateNewJob(JobType.Backup) as BackupJob;
            job.JobName = name;
            // The name is set first, then replaced by the manager's unique version of it. A clash
            // gets a numbered suffix and a null name becomes the default name;
            // NewPlanShowsInSortedListWithUniqueName checks both.
            job.JobName = Manager.GetUniqueJobName(job);
            job.JobTarget = JobTarget.Local;
            // A null target is stored as an empty path, never as null.
            job.TargetPath = target ?? string.Empty;
            foreach (string source in sources)
            {
                job.SourceList.Add(new BackupSource { SourcePath = source, SourceFilter = MediaType.AllFiles });
            }

            // Logical disk info for the sources and the target is filled before AddBackupJob, as
            // the wizard does. The helper asserts AddBackupJob returned OK before it hands the
            // plan back.
            BackupJob.FillSourceFileLogicalDiskInfo(job);
            BackupJob.FillTargetPathLogicalDiskInfo(job);
            Assert.Equal(ErrorCode.OK, Manager.AddBackupJob(job));
            return job;
        }

        /// <summary>
        /// Creates root/name with an empty "sub" folder inside and fileCount zero-filled files
        /// named f0, f1 and so on. Even indexes go into sub and odd ones into the folder itself:
        /// with fileCount 3 this gives sub/f0.bin, f1.bin and sub/f2.bin, the layout the zip test
        /// expects.
        /// </summary>
        private string MakeFolder(string name, int fileCount = 0, int fileSize = 16)
        {
            string folder = Path.Combine(this.root, name);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            for (int i = 0; i < fileCount; i++)
            {
                File.WriteAllBytes(Path.Combine(folder, i % 2 == 0 ? "sub" : string.Empty, "f" + i + ".bin"), new byte[fileSize]);
            }

            return folder;
        }

        /// <summary>
        /// Shared with CloudTests, which passes its own manager; the default is DataManager's
        /// instance.
        /// </summary>
        internal static void WaitForEnd(BackupJob job, UIJobManager manager = null)
        {
            manager = manager ?? Manager;
            DateTime limit = DateTime.Now.AddSeconds(30);
            // Polls every 20 ms until neither the job nor the manager is running anything, or
            // until 30 seconds have passed. Only the job's own state is asserted afterwards.
            while ((job.GetIsJobRealRunning() || manager.RunningJob != null) && DateTime.Now < limit)
            {
                Thread.Sleep(20);
            }

            Assert.False(job.GetIsJobRealRunning());
        }

        [Fact]
        public void NewPlanShowsInSortedListWithUniqueName()
        {
            BackupJob first = this.AddPlan("Photos");
            BackupJob second = this.AddPlan("Photos");
            // A null name exercises the default-name rule in GetUniqueJobName.
            BackupJob unnamed = this.AddPlan(null);

            Assert.Equal("Photos (2)", second.JobName);
            Assert.Equal("My Backup", unnamed.JobName);
            // The first plan leads as the default; the rest follow in name order, so "My Backup"
            // comes before "Photos (2)".
            Assert.Equal(new[] { first, unnamed, second }, Manager.SortedBackupJobList.ToArray());
        }

        [Fact]
        public void EditedPlanKeepsItsOwnName()
        {
            BackupJob job = this.AddPlan("Music");

            // A plan's own name does not count as a clash with itself, so an edited plan keeps its
            // name without a suffix.
            Assert.Equal("Music", Manager.GetUniqueJobName(job));
            job.JobName = "Music and more";
            Assert.True(Manager.UpdateJob(job));
            // UpdateJob returns false for a job the manager never added.
            Assert.False(Manager.UpdateJob(Job.CreateNewJob(JobType.Backup) as BackupJob));
        }

        /// <summary>
        /// The first plan is the default and leads the list; SetDefault moves it; deleting as the
        /// list does (JobListViewModel.OnDeleteJob, OnAfterJobDeleted) passes it on, and to null
        /// after the last plan; a default deleted elsewhere gives way to the next new plan.
        /// </summary>
        [Fact]
        public void DefaultPlanRules()
        {
            BackupJob a = this.AddPlan("A");
            BackupJob b = this.AddPlan("B");
            // The first plan added becomes the default without any call to SetDefaultBackupJob.
            Assert.Same(a, Manager.DefaultBackupJob);

            Manager.SetDefaultBackupJob(b);
            // After SetDefaultBackupJob, the new default moves to the head of the sorted list.
            Assert.Same(b, Manager.SortedBackupJobList.First());

            this.DeleteAsTheListDoes(b);
            Assert.Same(a, Manager.DefaultBackupJob);
            this.DeleteAsTheListDoes(a);
            // Deleting the last plan leaves no default and an empty list.
            Assert.Null(Manager.DefaultBackupJob);
            Assert.Empty(Manager.SortedBackupJobList);

            // Signing out deletes a cloud plan without the list: the next new plan is the default.
            Manager.DeleteBackupJob(this.AddPlan("C"));
            // C was the default and was removed without reassigning the default; D must still
            // become the default.
            Assert.Same(this.AddPlan("D"), Manager.DefaultBackupJob);
        }

        /// <summary>
        /// Deletes the plan, then its restore points. If the plan is still the default after
        /// deletion, the default passes to whatever now leads the sorted list, or to null when the
        /// list is empty.
        /// </summary>
        private void DeleteAsTheListDoes(BackupJob job)
        {
            Assert.Equal(ErrorCode.Successful, Manager.DeleteBackupJob(job));
            DataManager.RestorePointManager.DeleteAllRestorePoint(job);
            if (job == Manager.DefaultBackupJob)
            {
                Manager.SetDefaultBackupJob(Manager.SortedBackupJobList.FirstOrDefault());
            }
        }

        [Fact]
        public void ActivateAndDeactivate()
        {
            BackupJob job = this.AddPlan("A");
            // An old error is set first so that reactivating has a state to return to: UIState
            // goes back to Failed, not to an idle state.
            job.Error = new JobError { ErrorCode = ErrorCode.Common_TargetNotFound };
            List<string> changes = new List<string>();
            // Records every JobStatus property name raised, to show that deactivating notifies
            // UIState.
            job.JobStatus.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            Manager.DeactiveJob(job);
            Assert.False(job.IsActived);
            Assert.Equal(JobUIState.Deactived, job.JobStatus.UIState);
            Assert.Contains("UIState", changes);

            Manager.ActiveJob(job);
            Assert.True(job.IsActived);
            Assert.Equal(JobUIState.Failed, job.JobStatus.UIState);
        }

        /// <summary>
        /// An active plan runs once its scheduled time has passed, and not again until the next;
        /// a deactivated one does not run. A weekly or monthly plan is due on its day at its time.
        /// </summary>
        [Fact]
        public void ScheduledPlanRunsWhenDueWhileActive()
        {
            BackupJob job = this.AddPlan("Daily", this.MakeFolder("target"), this.MakeFolder("docs", 2));
            // CreateTime three days back gives the daily schedule a due time that has already
            // passed.
            job.CreateTime = DateTime.Now.AddDays(-3);
            job.JobScheduleOption.ScheduleType = JobScheduleType.Daily;
            // The start time was a minute ago, so today's run is already due.
            job.JobScheduleOption.Daily = new ScheduleDaily { StartTime = DateTime.Now.AddMinutes(-1) };
            Manager.UpdateJob(job);

            Manager.DeactiveJob(job);
            // The plan is due but deactivated, so RunDueJobs starts nothing.
            Manager.RunDueJobs(DateTime.Now);
            Assert.Null(Manager.RunningJob);

            Manager.ActiveJob(job);
            Manager.RunDueJobs(DateTime.Now);
            WaitForEnd(job);
            // A second call at the same time must not run the plan again. The single restore point
            // asserted below proves it ran once.
            Manager.RunDueJobs(DateTime.Now);
            WaitForEnd(job);

            Assert.Single(DataManager.RestorePointManager.GetRestorePoints(job));

            // A Friday, the 15th, and the third Monday (the 21st: April 2025 begins on a Tuesday).
            DateTime ten = new DateTime(2025, 1, 1, 10, 0, 0);
            job.JobScheduleOption.ScheduleType = JobScheduleType.Weekly;
            // Only the time of day of ten, 10:00, is used as the start time.
            job.JobScheduleOption.Weekly = new ScheduleWeekly { DayOfWeek = DayOfWeek.Friday, StartTime = ten };
            AssertDueAt(job, new DateTime(2025, 3, 7, 10, 0, 0));
            job.JobScheduleOption.ScheduleType = JobScheduleType.Monthly;
            // DayMode uses NthDayOfMonth; WeekDayMode below uses NthWeekOfMonth together with
            // DayOfWeek.
            job.JobScheduleOption.Monthly = new ScheduleMonthly { MonthlyMode = MonthlyMode.DayMode, NthDayOfMonth = 15, StartTime = ten };
            AssertDueAt(job, new DateTime(2025, 4, 15, 10, 0, 0));
            job.JobScheduleOption.Monthly = new ScheduleMonthly { MonthlyMode = MonthlyMode.WeekDayMode, NthWeekOfMonth = WeekOfMonth.Third, DayOfWeek = DayOfWeek.Monday, StartTime = ten };
            AssertDueAt(job, new DateTime(2025, 4, 21, 10, 0, 0));
        }

        /// <summary>
        /// The plan, last run six days before due, does not run a minute before due and runs at due.
        /// </summary>
        private static void AssertDueAt(BackupJob job, DateTime due)
        {
            // CreateTime a year before due, so the plan exists well before every occurrence
            // tested.
            job.CreateTime = due.AddYears(-1);
            // A last run six days back falls after the previous occurrence. For the weekly
            // schedule that occurrence was seven days earlier, and for the monthly ones about a
            // month earlier. So nothing is due until the given time.
            job.LastRunTime = due.AddDays(-6);
            Manager.RunDueJobs(due.AddMinutes(-1));
            WaitForEnd(job);
            // An unchanged LastRunTime shows no run started a minute early.
            Assert.Equal(due.AddDays(-6), job.LastRunTime);

            Manager.RunDueJobs(due);
            WaitForEnd(job);
            // Any change to LastRunTime shows that a run happened at due.
            Assert.NotEqual(due.AddDays(-6), job.LastRunTime);
        }

        [Fact]
        public void RunCopiesSourcesAndRecordsRestorePointAndDeletingDataRemovesIt()
        {
            string source = this.MakeFolder("docs", 6);
            string target = this.MakeFolder("target");
            // A file already in target/Docs makes the plan's folder name clash, so the run writes
            // to "Docs (2)". Deleting the plan's data must then leave precious.jpg in place.
            string precious = Path.Combine(this.MakeFolder(Path.Combine("target", "Docs")), "precious.jpg");
            File.WriteAllBytes(precious, new byte[1]);
            // Six source files: f0, f2 and f4 in sub, f1, f3 and f5 at the top. TotalCount and
            // FinishedCount must both reach 6.
            BackupJob job = this.AddPlan("Docs", target, source);
            List<int> progress = new List<int>();
            job.JobStatus.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Progress")
                {
                    progress.Add(job.JobStatus.Progress);
                }
            };
            bool started = false;

            // The callback passed to ForceStart sets started; it is checked once the run has
            // ended.
            Manager.ForceStart(job, () => started = true);
            WaitForEnd(job);

            Assert.True(started);
            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            Assert.Equal(6, job.JobStatus.TotalCount);
            Assert.Equal(6, job.JobStatus.FinishedCount);
            Assert.Equal(100, progress.Last());
            string copied = Path.Combine(target, "Docs (2)", "docs");
            // Compares paths relative to each root, so the copy must repeat the source tree under
            // target/Docs (2)/docs.
            Assert.Equal(
                Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(f => f.Substring(source.Length)).OrderBy(f => f),
                Directory.GetFiles(copied, "*", SearchOption.AllDirectories).Select(f => f.Substring(copied.Length)).OrderBy(f => f));
            RestorePoint point = Assert.Single(DataManager.RestorePointManager.GetRestorePoints(job));
            Assert.Equal(6, point.FileCount);

            // Deletes as the list does, then DeleteBackUpData removes the copied "Docs (2)"
            // folder. The source and the file that was already in the target stay in place.
            Assert.Equal(ErrorCode.Successful, Manager.DeleteBackupJob(job));
            DataManager.RestorePointManager.DeleteAllRestorePoint(job);
            DataManager.RestorePointManager.DeleteBackUpData(job);
            Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
            Assert.False(Directory.Exists(Path.Combine(target, "Docs (2)")));
            Assert.True(File.Exists(precious));
            Assert.True(Directory.Exists(source));
        }

        [Fact]
        public void SnapshotPlanWritesOneZipPerRun()
        {
            string source = this.MakeFolder("pics", 3);
            // This target does not exist yet; the run must create it.
            string target = Path.Combine(this.root, "new target");
            BackupJob job = this.AddPlan("Pics", target, source);
            // IsCopyBackup set to false together with IsArchive makes a snapshot plan: one zip per
            // run under target/Pics.
            job.ExtendJobTarget.IsCopyBackup = false;
            job.Option.IsArchive = true;
            job.Option.CompressLevel = CompressLevel.level_high;

            Manager.ForceStart(job);
            WaitForEnd(job);

            string zip = Assert.Single(Directory.GetFiles(Path.Combine(target, "Pics"), "*.zip"));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Entry names use forward slashes and begin with the source folder's name. With 3
                // files, MakeFolder puts f1 at the top and f0 and f2 in sub.
                Assert.Equal(new[] { "pics/f1.bin", "pics/sub/f0.bin", "pics/sub/f2.bin" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                // The files are zero-filled, so at the high level every entry must compress to
                // less than its length.
                Assert.All(archive.Entries, e => Assert.True(e.CompressedLength < e.Length));
            }

            // The restore point's DataPath is the zip file itself.
            Assert.Equal(zip, Assert.Single(DataManager.RestorePointManager.GetRestorePoints(job)).DataPath);
        }

        [Fact]
        public void MissingTargetRaisesTheRequestAndTheChosenFolderIsUsed()
        {
            string source = this.MakeFolder("docs", 2);
            string gone = UnpluggedDrive;
            string other = this.MakeFolder("other");
            BackupJob job = this.AddPlan("Docs", gone, source);
            List<ShowDialogEventArgs> requests = new List<ShowDialogEventArgs>();
            // The first request picks no folder, so the run fails with Common_TargetNotFound. The
            // second picks the other folder. ResultCode is Cancel both times, yet the chosen
            // folder is still used.
            EventHandler<ShowDialogEventArgs> handler = (s, e) =>
            {
                requests.Add(e);
                MissingBackupTargetDialogActionUtility utility = (MissingBackupTargetDialogActionUtility)e.ActionUtility;
                utility.UserSelectedNewFolder = requests.Count == 1 ? null : other;
                e.ResultCode = BIUCore.Native.ShowDialogResult.Cancel;
            };
            Manager.ShowDialog += handler;

            Manager.ForceStart(job);
            WaitForEnd(job);
            Assert.Equal(ErrorCode.Common_TargetNotFound, job.Error.ErrorCode);
            // A failed run records no restore point.
            Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));

            Manager.ForceStart(job);
            WaitForEnd(job);

            Assert.Equal(2, requests.Count);
            // The request is synchronous and carries the job and the missing target path.
            Assert.Equal(ActionType.Sync, requests[0].ActionType);
            Assert.Equal(ActionEvent.Common_ShowMissingBackupTargetDialog, requests[0].ActionEvent);
            Assert.Same(job, ((MissingBackupTargetDialogActionUtility)requests[0].ActionUtility).BKSource);
            Assert.Equal(gone, ((MissingBackupTargetDialogActionUtility)requests[0].ActionUtility).TargetFolder);
            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            // The chosen folder is written back into the plan's TargetPath, and the run copies
            // there.
            Assert.Equal(other, job.TargetPath);
            Assert.True(File.Exists(Path.Combine(other, "Docs", "docs", "f1.bin")));
        }

        /// <summary>
        /// The list's cancel (ForceStop with a callback) during a run: the run ends early, without
        /// a restore point or an error marker, and the callback comes after the end.
        /// </summary>
        [Fact]
        public void CancelStopsTheRunAndCallsBack()
        {
            // Forty files give the run room to be stopped after the first one finishes.
            string source = this.MakeFolder("docs", 40);
            string target = this.MakeFolder("target");
            BackupJob job = this.AddPlan("Docs", target, source);
            ManualResetEventSlim calledBack = new ManualResetEventSlim();
            bool wasRunningAtCallback = true;
            job.JobStatus.PropertyChanged += (s, e) =>
            {
                // The stop is requested from inside the progress notification, once FinishedCount
                // reaches 1.
                if (e.PropertyName == "FinishedCount" && job.JobStatus.FinishedCount == 1)
                {
                    Manager.ForceStop(job, () =>
                    {
                        // The running state is captured inside the callback, to show that the
                        // callback comes only after the job has stopped.
                        wasRunningAtCallback = job.GetIsJobRealRunning();
                        calledBack.Set();
                    });
                }
            };

            Manager.ForceStart(job);

            // Fails if the callback does not come within 30 seconds.
            Assert.True(calledBack.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(wasRunningAtCallback);
            Assert.Null(Manager.RunningJob);
            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            // Fewer than 40 files finished shows the run ended early.
            Assert.True(job.JobStatus.FinishedCount < 40);
            Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
        }

        /// <summary>
        /// The list's error button (HandleSpecialError): an error with its own dialog is asked of
        /// the manager's listeners; any other error is left to the result dialog.
        /// </summary>
        [Fact]
        public void SpecialErrorAsksForItsDialog()
        {
            BackupJob job = this.AddPlan("Docs");
            List<ShowDialogEventArgs> requests = new List<ShowDialogEventArgs>();
            Manager.ShowDialog += (s, e) => requests.Add(e);

            job.Error = new JobError { ErrorCode = ErrorCode.Common_TargetNotFound };
            // Common_TargetNotFound returns false and raises no request; it is left to the result
            // dialog.
            Assert.False(job.HandleSpecialError());
            job.Error = new JobError { ErrorCode = ErrorCode.cloud_not_enough_space };
            // cloud_not_enough_space returns true and raises exactly one Common_ShowDialog
            // request, carrying the code and the job.
            Assert.True(job.HandleSpecialError());

            ShowDialogEventArgs request = Assert.Single(requests);
            Assert.Equal(ActionEvent.Common_ShowDialog, request.ActionEvent);
            CommonDialogActionUtility utility = Assert.IsType<CommonDialogActionUtility>(request.ActionUtility);
            Assert.Equal(ErrorCode.cloud_not_enough_space, utility.ErrCode);
            Assert.Same(job, utility.CurJob);
        }

        /// <summary>
        /// A plan saved while another runs (SetTempAbortJob) starts when the running one ends.
        /// </summary>
        [Fact]
        public void WaitingPlanStartsAfterTheRunningOne()
        {
            string target = this.MakeFolder("target");
            BackupJob first = this.AddPlan("First", target, this.MakeFolder("a", 20));
            BackupJob second = this.AddPlan("Second", target, this.MakeFolder("b", 2));
            ManualResetEventSlim release = new ManualResetEventSlim();
            // Every dialog request blocks for up to 30 seconds until release is set. This holds
            // the first run on its missing-target dialog, so it stays the RunningJob.
            Manager.ShowDialog += (s, e) => release.Wait(TimeSpan.FromSeconds(30));
            // The target is changed after AddPlan, so the first run must raise the missing-target
            // dialog.
            first.TargetPath = UnpluggedDrive;

            Manager.ForceStart(first);
            Assert.Same(first, Manager.RunningJob);
            // While the first plan runs, the second is queued, not started.
            Manager.SetTempAbortJob(second);
            Assert.False(second.GetIsJobRealRunning());
            // Releasing lets the handler return without choosing a folder, which ends the first
            // run; the second then starts on its own.
            release.Set();
            WaitForEnd(first);
            WaitForEnd(second);

            // One restore point shows that the queued plan ran to completion.
            Assert.Single(DataManager.RestorePointManager.GetRestorePoints(second));
        }

        [Fact]
        public void PlansAndDefaultSurviveAReload()
        {
            string target = this.MakeFolder("target");
            // The source path lies under the root but is never created; after reload, only the
            // path is checked.
            BackupJob a = this.AddPlan("A", target, Path.Combine(this.root, "src"));
            BackupJob b = this.AddPlan("B");
            b.ExtendJobTarget.IsCopyBackup = false;
            b.JobScheduleOption.ScheduleType = JobScheduleType.Weekly;
            b.JobScheduleOption.Weekly = new ScheduleWeekly { DayOfWeek = DayOfWeek.Friday };
            Manager.UpdateJob(b);
            Manager.SetDefaultBackupJob(b);
            Manager.DeactiveJob(a);

            // Setting the same data folder again makes the manager reload plans and the default
            // from what was saved there.
            DataManager.DataFolder = Path.Combine(this.root, "data");

            BackupJob[] loaded = Manager.SortedBackupJobList.ToArray();
            // b leads as the default, then a.
            Assert.Equal(new[] { b.JobId, a.JobId }, loaded.Select(j => j.JobId));
            Assert.Same(loaded[0], Manager.DefaultBackupJob);
            // IsCopyBackup set to false reloads as IsSnapshotBackup true.
            Assert.True(loaded[0].IsSnapshotBackup);
            Assert.Equal(DayOfWeek.Friday, loaded[0].JobScheduleOption.Weekly.DayOfWeek);
            // Deactivation, the target path and the source path all survive the reload.
            Assert.False(loaded[1].IsActived);
            Assert.Equal(target, loaded[1].TargetPath);
            Assert.Equal(Path.Combine(this.root, "src"), loaded[1].SourceList.Single().SourcePath);
        }
    }
}
