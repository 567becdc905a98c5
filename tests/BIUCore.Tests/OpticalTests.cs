using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Manager;
using BIUCore.Models;
using BIUCore.Native;
using Utilities;
using Xunit;

namespace BIUCore.Tests
{
    /// <summary>
    /// A plan with a disc target run by the plan manager, each request answered as the module's
    /// BackupController and its disc windows answer it. The recorders R: and S: are folders of the test.
    /// </summary>
    [Collection("Core")]
    public class OpticalTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "h7-optical-" + Guid.NewGuid().ToString("N"));
        private readonly List<ActionEvent> requests = new List<ActionEvent>();

        public OpticalTests()
        {
            DataManager.DataFolder = Path.Combine(this.root, "data");
            AppSettings.Instance.SetSetting(ODDBackupMethods.DrivesSetting, "R=" + this.DiscR + "|S=" + this.DiscS);
        }

        private string DiscR
        {
            get { return Path.Combine(this.root, "discR"); }
        }

        private string DiscS
        {
            get { return Path.Combine(this.root, "discS"); }
        }

        public void Dispose()
        {
            AppSettings.Instance.SetSetting(ODDBackupMethods.DrivesSetting, null);
            DataManager.DataFolder = null;
            Directory.Delete(this.root, true);
        }

        private static UIJobManager Manager
        {
            get { return DataManager.UIJobManagerInstance; }
        }

        /// <summary>
        /// A disc plan as the target step saves it: the recorder's root as the path.
        /// </summary>
        private BackupJob AddDiscPlan(string targetPath)
        {
            string source = Path.Combine(this.root, "docs");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

            BackupJob job = Job.CreateNewJob(JobType.Backup) as BackupJob;
            job.JobName = "Disc";
            job.JobTarget = JobTarget.OpticalDisk;
            job.TargetPath = targetPath;
            job.SourceList.Add(new BackupSource { SourcePath = source, SourceFilter = MediaType.AllFiles });
            Assert.Equal(ErrorCode.OK, Manager.AddBackupJob(job));
            return job;
        }

        private void Run(BackupJob job, Action<ShowDialogEventArgs> answer)
        {
            Manager.ShowDialog += (s, e) =>
            {
                lock (this.requests)
                {
                    this.requests.Add(e.ActionEvent);
                }

                answer(e);
            };

            Manager.ForceStart(job);
            DateTime limit = DateTime.Now.AddSeconds(30);
            while ((job.GetIsJobRealRunning() || Manager.RunningJob != null) && DateTime.Now < limit)
            {
                Thread.Sleep(20);
            }

            Assert.False(job.GetIsJobRealRunning());
        }

        /// <summary>
        /// No disc in R:, so the run asks for one; in the waiting window the user picks S:, which
        /// holds a blank disc, and the plan is written there.
        /// </summary>
        [Fact]
        public void WaitingForDiscThenPickingAnotherRecorderWritesThePlanThere()
        {
            Directory.CreateDirectory(this.DiscS);
            BackupJob job = this.AddDiscPlan(@"R:\");

            this.Run(job, e =>
            {
                if (e.ActionEvent == ActionEvent.ODD_ShowWaitingForDiscWindow)
                {
                    // As WaitingForDiscWindow lists the recorders and selects one.
                    DeviceInfo[] devices = new DeviceInfo[26];
                    int count = ODDBackupMethods.GetDevices(devices, 26);
                    DeviceInfo device = devices.Take(count).Single(d => d.Drive == 'S');
                    ODDBackupMethods.SetCurrentDevice(ref device);
                }
            });

            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            Assert.Equal("b", File.ReadAllText(Path.Combine(this.DiscS, "Disc", "docs", "sub", "b.txt")));
            Assert.False(Directory.Exists(this.DiscR));
            Assert.Equal(new[] { ActionEvent.ODD_CheckLimitation, ActionEvent.ODD_ShowWaitingForDiscWindow, ActionEvent.ODD_ShowWaitingCDEndWindow }, this.requests);
            Assert.Single(DataManager.RestorePointManager.GetRestorePoints(job));
        }

        /// <summary>
        /// A disc that holds data: Yes to the warning and to the erase, the erase window empties it,
        /// and only the plan is on the disc afterwards.
        /// </summary>
        [Fact]
        public void DiscHoldingDataIsErasedBeforeThePlanIsWritten()
        {
            Directory.CreateDirectory(Path.Combine(this.DiscR, "old"));
            File.WriteAllText(Path.Combine(this.DiscR, "old", "old.txt"), "old");
            BackupJob job = this.AddDiscPlan(@"R:\");

            this.Run(job, e =>
            {
                if (e.ActionEvent == ActionEvent.ODD_ShowEraseWindow)
                {
                    // As EraseProgressWindow does before the request is answered Yes.
                    Assert.True(ODDBackupMethods.GetEraseTime(EraseMode.MINUTE) > 0);
                    ODDBackupMethods.EraseRW(EraseMode.MINUTE);
                }
            });

            Assert.Equal(ErrorCode.Common_None, job.Error.ErrorCode);
            Assert.Equal(new[] { "Disc" }, Directory.GetFileSystemEntries(this.DiscR).Select(Path.GetFileName).ToArray());
            Assert.Contains(ActionEvent.ODD_ShowDiscWarningWindow, this.requests);
        }

        /// <summary>
        /// No to the warning (the controller answers Cancel): the run ends cancelled, nothing is
        /// erased or written.
        /// </summary>
        [Fact]
        public void RefusingTheDiscWarningLeavesTheDiscAsItWas()
        {
            Directory.CreateDirectory(this.DiscR);
            File.WriteAllText(Path.Combine(this.DiscR, "old.txt"), "old");
            BackupJob job = this.AddDiscPlan(@"R:\");

            this.Run(job, e =>
            {
                if (e.ActionEvent == ActionEvent.ODD_ShowDiscWarningWindow)
                {
                    e.ResultCode = ShowDialogResult.Cancel;
                }
            });

            Assert.Equal(ErrorCode.Common_Cancelled, job.Error.ErrorCode);
            Assert.Equal(new[] { "old.txt" }, Directory.GetFileSystemEntries(this.DiscR).Select(Path.GetFileName).ToArray());
            Assert.DoesNotContain(ActionEvent.ODD_ShowEraseWindow, this.requests);
            Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
        }

        /// <summary>
        /// Cancel in the waiting window: the controller force-stops the plan, which ends without
        /// writing anything once no disc has come.
        /// </summary>
        [Fact]
        public void CancellingTheWaitForADiscStopsTheRun()
        {
            BackupJob job = this.AddDiscPlan(@"R:\");

            this.Run(job, e =>
            {
                if (e.ActionEvent == ActionEvent.ODD_ShowWaitingForDiscWindow)
                {
                    Manager.ForceStop(e.ActionUtility.ODDJob, null);
                }
            });

            Assert.Equal(ErrorCode.Common_Cancelled, job.Error.ErrorCode);
            Assert.False(Directory.Exists(this.DiscR));
            Assert.DoesNotContain(ActionEvent.ODD_ShowWaitingCDEndWindow, this.requests);
            Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
        }
    }
}
