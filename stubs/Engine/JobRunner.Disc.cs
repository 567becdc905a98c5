// Stand-in for the backup engine's disc path: stages the plan's files (a zip for a snapshot plan) and
// writes them with the optical drive stand-in (ODDBackupMethods), asking for a disc through the dialog requests.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Models;
using BIUCore.Native;
using Ellemex.License;

namespace BIUCore.Manager
{
    internal sealed partial class JobRunner
    {
        /// <summary>
        /// A run refused in a dialog, or stopped, is no failure: it ends with no error and writes nothing.
        /// </summary>
        private ErrorCode RunDisc()
        {
            if (this.AskDisc(ActionEvent.ODD_CheckLimitation, LicenseLimitationId.BKUP_ODD_LIMITATION_ID.ToString(), null) == ShowDialogResult.Cancel)
            {
                return ErrorCode.Common_None;
            }

            if (!string.IsNullOrEmpty(this.Job.TargetPath))
            {
                ODDBackupMethods.SelectDevice(this.Job.TargetPath[0]);
            }

            bool isSourceMissing;
            List<SourceFile> files = this.CollectFiles(out isSourceMissing);
            JobStatus status = this.Job.JobStatus;

            string stagingFolder = Path.Combine(Path.GetTempPath(), "BackItUpDisc", this.Job.JobId);
            if (Directory.Exists(stagingFolder))
            {
                Directory.Delete(stagingFolder, true);
            }

            Directory.CreateDirectory(stagingFolder);
            try
            {
                string folderName = GetSafeName(this.Job.JobName);
                status.ODDBackupStep = this.Job.IsSnapshotBackup ? ODDBackupStep.FilesCompress : ODDBackupStep.FilesCopy;
                string written = this.WriteData(files, Path.Combine(stagingFolder, folderName));

                if (written == null || !this.WaitForDisc())
                {
                    return ErrorCode.Common_None;
                }

                string disc = ODDBackupMethods.GetDiscFolder();
                if (Directory.EnumerateFileSystemEntries(disc).Any()
                    && (this.AskDisc(ActionEvent.ODD_ShowDiscWarningWindow, string.Empty, null) == ShowDialogResult.Cancel
                        || this.AskDisc(ActionEvent.ODD_ShowEraseWindow, string.Empty, null) == ShowDialogResult.Cancel))
                {
                    return ErrorCode.Common_None;
                }

                status.ODDBackupStep = ODDBackupStep.FilesBurn;
                status.BurningPhase = "Burning";
                status.BurningPhaseProgress = 0;
                ODDBackupMethods.Burn(stagingFolder);
                status.BurningPhaseProgress = 100;

                this.Job.DataPath = Path.Combine(disc, folderName);
                this.AddRestorePoint(this.Job.IsSnapshotBackup ? Path.Combine(disc, folderName, Path.GetFileName(written)) : this.Job.DataPath);
            }
            finally
            {
                Directory.Delete(stagingFolder, true);
            }

            return isSourceMissing ? ErrorCode.Common_SourceNotFound : ErrorCode.Common_None;
        }

        /// <summary>
        /// Asks for a disc while the recorder holds none, checking once a second; then asks to end
        /// the wait. False when the run is stopped or the wait is cancelled.
        /// </summary>
        private bool WaitForDisc()
        {
            if (ODDBackupMethods.GetDiscFolder() != null)
            {
                return true;
            }

            this.AskDisc(ActionEvent.ODD_ShowWaitingForDiscWindow, "CD / DVD / BD", string.Empty, ActionType.Async);
            while (ODDBackupMethods.GetDiscFolder() == null)
            {
                if (this.isStopRequested)
                {
                    return false;
                }

                Thread.Sleep(1000);
            }

            return !this.isStopRequested && this.AskDisc(ActionEvent.ODD_ShowWaitingCDEndWindow, string.Empty, null) != ShowDialogResult.Cancel;
        }

        private ShowDialogResult AskDisc(ActionEvent actionEvent, string message1, string message2, ActionType actionType = ActionType.Sync)
        {
            ODDBackupActionUtility utility = new ODDBackupActionUtility
            {
                ODDJob = this.Job,
                ODDInsertDicsNo = 1,
                Messages = new ActionMessages(message1, message2)
            };
            ShowDialogEventArgs e = new ShowDialogEventArgs(actionType, actionEvent, utility);
            this.manager.RaiseShowDialog(e);
            return e.ResultCode;
        }
    }
}
