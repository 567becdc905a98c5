/*
 * Turns dialog requests raised by the backup job manager into WPF windows, and writes the user's
 * answer back into the event arguments that the job reads. One shared instance subscribes to the
 * manager's ShowDialog event in Init and unsubscribes in Uninit. Every request goes through a
 * single handler that switches on the action event. Optical-disc requests open waiting, warning,
 * erase and erase-progress windows, check license limits and can force-stop the disc job; common
 * requests show failure, upgrade, low-space and missing-target dialogs. The handler runs on the
 * raiser's thread, so windows are built on the UI dispatcher, and the fields that hold open
 * windows are shared between those calls.
 */
using System;
using System.Windows;

using BackItUp.NLogger;
using Utilities.Common;
using Utilities.Extensions;

using BackItUp.Modules.Backup.Controls.ODDBackup;
using BackItUp.Theme;
using BackItUp.Theme.CustomControl;
using BIUCore.Native;
using BIUCore.Error;

using BackItUp.Infrastructure;
using BackItUp.Infrastructure.CommonUtility;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using BackItUp.Common;

using Utilities;

using LicenseLimitationId = Ellemex.License.LicenseLimitationId;
using BIUCore.Event;
using BIUCore.Models;
using PopupExtension = BackItUp.Infrastructure.Models.PopupExtension;

namespace BackItUp.Modules.Backup.Controls
{
    /// <summary>
    /// Holds one instance for the whole application; the private constructor stops other code from
    /// creating a second one, so every caller shares the window fields and the stored limitation
    /// answer.
    /// </summary>
    public sealed class BackupController
    {
        private BackupController() { }

        /// <summary>
        /// The static field of this nested class is created once under the runtime's
        /// type-initialization rules, with no explicit lock, when Instance is read.
        /// </summary>
        private class Nested
        {
            internal static readonly BackupController instance = new BackupController() ;
        }

        public static BackupController Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// Each window field is non-null only while its popup is open. Handlers check the field
        /// before creating a window, so a repeated request does not open a second window while one
        /// is showing, and they clear it once the popup returns.
        /// </summary>
        private WaitingForDiscWindow window_WaitingForDisc;
        private DiscWarningWindow window_DiscWarning;
        private EraseWindow window_Erase;
        private EraseProgressWindow window_EraseProgress;
        /// <summary>
        /// Filled by reference while the cloud-space dialog is open, so a later CloseDialog request
        /// for cloud_not_enough_space can close it from outside.
        /// </summary>
        private WindowTaskDialog window_OnlineNotEnoughSpace;

        /// <summary>
        /// Only the ODD_ShowWaitingCDEndWindow branch writes this; once it holds Cancel, each later
        /// end request that arrives without a visible waiting window also cancels the disc job.
        /// </summary>
        private BIUCore.Native.ShowDialogResult lastWaitCDEndResult = BIUCore.Native.ShowDialogResult.Yes;
        /// <summary>
        /// Set for the length of one license activation on the UI thread; a nested check that
        /// reaches that code while the flag is set skips activation and returns Yes.
        /// </summary>
        private bool isLimitationDialogPopup;

        #region Internal Methods
        /// <summary>
        /// Subscribes only if the job manager already exists; when it is null nothing is hooked and
        /// no dialog requests reach this class, yet true is still returned.
        /// </summary>
        public bool Init()
        {

            if (BIUCore.DataManager.UIJobManagerInstance != null)
            {
                BIUCore.DataManager.UIJobManagerInstance.ShowDialog += UIJobManagerInstance_ShowDialog;
            }

            return true;
        }

        /// <summary>
        /// Detaches the handler that Init attached; for a standard event, removing a handler that
        /// is not attached has no effect.
        /// </summary>
        public void Uninit()
        {
            if (BIUCore.DataManager.UIJobManagerInstance != null)
            {
                BIUCore.DataManager.UIJobManagerInstance.ShowDialog -= UIJobManagerInstance_ShowDialog;
            }
        }

        public void CloseWindowsWithSpecified(params Type[] args)
        {
        }

        /// <summary>
        /// Force-stops the job and sends a cancel tracking item once the manager calls back. The
        /// four values from the job-type lookup fill the first four fields, and the rest are zeros
        /// and empty strings. The item is built before ForceStop, so the callback only has to send
        /// it.
        /// </summary>
        private void CancelBackupProgress(Job job)
        {
            var ellemexGuide = JobUtility.JobTypeToEllemexGuideCancelOperation(job.Type);
            var ellemexGuideItem = new EllemexGuideTracking(ellemexGuide.Item1, ellemexGuide.Item2, ellemexGuide.Item3, ellemexGuide.Item4, 0, 0, string.Empty, string.Empty);

            BIUCore.DataManager.UIJobManagerInstance.ForceStop(job, () =>
            {
                EllemexGuideHelper.SendEllemexGuideTracking(ellemexGuideItem);
            });
        }

        #endregion

        /// <summary>
        /// Runs on whichever thread raises the event. Branches that use Dispatcher.Invoke block
        /// that thread until the UI work and any dialog finish, so the result written into e is in
        /// place when the raiser reads it. Branches that use BeginInvoke queue their window and
        /// return at once, leaving the Yes set below.
        /// </summary>
        private void UIJobManagerInstance_ShowDialog(object sender, BIUCore.Event.ShowDialogEventArgs e)
        {
            #region sync
            try
            {
                LogHelper.UILogger.DebugFormat("Receive UIJobManagerInstance_ShowDialog, ActionType is {0}, ActionEvent is {1}", e.ActionType.ToString(), e.ActionEvent.ToString());

                // Only Sync and Async action types are handled; any other type leaves e.ResultCode
                // as the raiser set it.
                if (e.ActionType == BIUCore.Event.ActionType.Sync || e.ActionType == BIUCore.Event.ActionType.Async)
                {
                    // The default answer is Yes, so events with no case, and cases that never set
                    // a result, let the job continue.
                    e.ResultCode = BIUCore.Native.ShowDialogResult.Yes;

                    switch (e.ActionEvent)
                    {
                        case BIUCore.Event.ActionEvent.ODD_ShowWaitingForDiscWindow:
                            {
    
                                // Queued rather than invoked, so the job thread is not held while
                                // the popup waits for a disc. A Cancel here stops the disc job
                                // directly instead of going through the result code, which has
                                // already been returned as Yes.
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                {
                                    if (window_WaitingForDisc == null)
                                    {
                                        window_WaitingForDisc = new WaitingForDiscWindow(e);

                                        // Result is read after PopupDialog returns, so the window
                                        // is treated as closed by then; either the user or the
                                        // ODD_ShowWaitingCDEndWindow branch can close it.
                                        Utilities.Common.Utility.PopupDialog(window_WaitingForDisc);

                                        if (window_WaitingForDisc.Result == PopupExtension.ResultCode.Cancel)
                                        {
                                            CancelBackupProgress(e.ActionUtility.ODDJob);
                                        }

                                        // Cleared after the popup so that the next waiting request
                                        // can open a fresh window, and so that the CD-end branch
                                        // sees no window.
                                        window_WaitingForDisc = null;
                                    }
                                }));
                                break;
                            }
                        case BIUCore.Event.ActionEvent.ODD_ShowWaitingCDEndWindow:
                            {
                                //check limitation
                                if (Application.Current.Dispatcher.Invoke(() => window_WaitingForDisc != null && window_WaitingForDisc.IsVisible))
                                {
                                    // The limitation check runs only while the waiting-for-disc
                                    // window is shown, which is read on the UI thread: this request
                                    // arrives on the job's thread. Its answer is stored so later end requests
                                    // without that window repeat it. The field starts as Yes, so a
                                    // first request without the window lets the job go on.
                                    e.ResultCode = this.lastWaitCDEndResult= CheckLimitation(e.ActionUtility);
                                }
                                else
                                {
                                    e.ResultCode = lastWaitCDEndResult;
                                }


                                // A Cancel, whether fresh or repeated from lastWaitCDEndResult,
                                // force-stops the disc job here as well as being returned to the
                                // raiser.
                                if (e.ResultCode == BIUCore.Native.ShowDialogResult.Cancel)
                                {
                                    CancelBackupProgress(e.ActionUtility.ODDJob);
                                }

                                //close window
                                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                {
                                    CloseWindowsWithSpecified(typeof(WaitingForDiscWindow));

                                    if (window_WaitingForDisc != null)
                                        window_WaitingForDisc.Close();
                                }));
                                break;
                            }
                        case BIUCore.Event.ActionEvent.ODD_ShowDiscWarningWindow:
                            {
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                {
                                    // When the warning is set to be skipped, no window opens and
                                    // the stored preference decides. For example,
                                    // ODD_IsIgnoreDiscExistWarning true with
                                    // ODD_AlwaysUseSelectedDisc missing reads false and gives
                                    // Cancel; with it true, the result is Yes.
                                    if (AppSettings.Instance.GetBoolean("ODD_IsIgnoreDiscExistWarning", false))
                                    {
                                        bool isUseExist = AppSettings.Instance.GetBoolean("ODD_AlwaysUseSelectedDisc", false);
                                        e.ResultCode = isUseExist ? BIUCore.Native.ShowDialogResult.Yes : BIUCore.Native.ShowDialogResult.Cancel;
                                    }
                                    else
                                    {
                                        // If a warning window is already open, nothing is set here
                                        // and the request keeps the default Yes.
                                        if (null == window_DiscWarning)
                                        {
                                            window_DiscWarning = new DiscWarningWindow();
                                            Utilities.Common.Utility.PopupDialog(window_DiscWarning);
                                            PopupExtension.ResultCode resultCode = window_DiscWarning.Result;

                                            window_DiscWarning = null;
                                            // Any result other than OK counts as Cancel.
                                            if (resultCode != PopupExtension.ResultCode.OK)
                                            {
                                                e.ResultCode = BIUCore.Native.ShowDialogResult.Cancel;
                                            }
                                            else
                                            {
                                                e.ResultCode = BIUCore.Native.ShowDialogResult.Yes;
                                            }
                                        }
                                    }
                                }));
                                break;
                            }
                        case BIUCore.Event.ActionEvent.ODD_ShowEraseWindow:
                            {
                                // Invoke keeps the job thread waiting through both the erase
                                // confirmation and the erase progress popup, so Yes is returned
                                // only after the progress window closes.
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                {
                                    // As with the warning window, an erase window that is already
                                    // open leaves the default Yes in place.
                                    if (null == window_Erase)
                                    {
                                        window_Erase = new EraseWindow();
                                        Utilities.Common.Utility.PopupDialog(window_Erase);
                                        PopupExtension.ResultCode resultCode = window_Erase.Result;

                                        window_Erase = null;
                                        if (resultCode != PopupExtension.ResultCode.OK)
                                        {
                                            e.ResultCode = BIUCore.Native.ShowDialogResult.Cancel;
                                        }
                                        else
                                        {
                                            // The progress window opens only after the user
                                            // confirms, and its outcome is not checked: Yes is
                                            // returned whatever it shows.
                                            if (null == window_EraseProgress)
                                            {
                                                window_EraseProgress = new EraseProgressWindow();
                                                Utilities.Common.Utility.PopupDialog(window_EraseProgress);
                                                window_EraseProgress = null;
                                            }
                                            e.ResultCode = BIUCore.Native.ShowDialogResult.Yes;
                                        }
                                    }
                                }));
                                break;
                            }
                        case BIUCore.Event.ActionEvent.ODD_CallBackAfterJobWillStart:
							{
                                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                                {
                                }));
                                break;
                            }
                        // Unlike the CD-end branch, this check runs whether or not a waiting
                        // window is visible, and its answer is not stored in lastWaitCDEndResult.
                        case BIUCore.Event.ActionEvent.ODD_CheckLimitation:
                            e.ResultCode = CheckLimitation(e.ActionUtility);
							
							if (e.ResultCode == BIUCore.Native.ShowDialogResult.Cancel)
                            {
                                CancelBackupProgress(e.ActionUtility.ODDJob);
                            }

                            break;
                        case BIUCore.Event.ActionEvent.Common_ShowDialog:
                            {
                                ShowCommonDialog(e);
                                break;
                            }
                        case BIUCore.Event.ActionEvent.Common_ShowNotEnoughSpaceDialog:
                            {
                                ShowNotEnoughSpaceDialog(e);
                                break;
                            }
                        // Lets the job side close a dialog it opened earlier; CloseDialog handles
                        // only the cloud-space one.
                        case BIUCore.Event.ActionEvent.CloseDialog:
                            {
                                CloseDialog(e);
                                break;
                            }
                        case BIUCore.Event.ActionEvent.Common_ShowMissingBackupTargetDialog:
                            {
                                ShowMissingBackupTargetDialog(e);
                                break;
                            }
                        default:
                            break;
                    }
                }


            }
            catch (Exception e_)
            {
                // Any exception thrown on this thread, including one passed back through
                // Dispatcher.Invoke, answers Yes, so the job goes on instead of being cancelled.
                e.ResultCode = BIUCore.Native.ShowDialogResult.Yes;
                LogHelper.UILogger.Debug("Exception in BackupController.UIJobManagerInstance_ShowDialog", e_);
            }
            #endregion


        }

        /// <summary>
        /// Returns Yes unless Messages.Message1 names a license limitation and activating it fails.
        /// If ActionUtility is not an ODDBackupActionUtility, or Message1 is empty, the result is
        /// Yes with no UI work. The name is parsed and activated on the UI thread while the job
        /// thread waits in Invoke.
        /// </summary>
        private ShowDialogResult CheckLimitation(object ActionUtility)
        {
            ShowDialogResult resultCode = ShowDialogResult.Yes;

            var utility = ActionUtility as ODDBackupActionUtility;
            if (utility != null && !string.IsNullOrEmpty(utility.Messages.Message1))
            {
				LogHelper.UILogger.DebugFormat("CheckLimitation LicenseLimitationId is: {0}", utility.Messages.Message1);
			
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    if (!isLimitationDialogPopup)
                    {
                        isLimitationDialogPopup = true;

                        // A name that is not a LicenseLimitationId member makes Enum.Parse throw.
                        // The exception passes back through Invoke to the event handler, whose
                        // catch answers Yes.
                        LicenseLimitationId licenseLimitationId = (LicenseLimitationId)Enum.Parse(typeof(LicenseLimitationId), utility.Messages.Message1);
                        // A false return from ActivateLicenseLimitation is the only path to
                        // Cancel, and the callers then stop the disc job.
                        if (!EllemexLicenseManager.Instance.ActivateLicenseLimitation(licenseLimitationId))
                        {
                            resultCode = BIUCore.Native.ShowDialogResult.Cancel;
                        }
                        isLimitationDialogPopup = false;
                    }
                }));
            }

            return resultCode;
        }

        /// <summary>
        /// Null args or a missing utility are ignored. The cast throws if ActionUtility is some
        /// other type, and that exception reaches the handler's catch. Error codes other than
        /// cloud_not_enough_space do nothing.
        /// </summary>
        private void CloseDialog(BIUCore.Event.ShowDialogEventArgs e)
        {
            bool isNullRef = e == null;

            if (isNullRef || e.ActionUtility == null)
                return;

            var closeDialogUtility = (CloseDialogActionUtility)e.ActionUtility;

            ErrorCode errorCode = closeDialogUtility.ErrCode;

            switch (errorCode)
            {
                case ErrorCode.cloud_not_enough_space:
                    {
                        // Queued, so the close runs after the current UI work; if the dialog has
                        // already ended and cleared the field, nothing is closed.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            if (window_OnlineNotEnoughSpace != null)
                                window_OnlineNotEnoughSpace.CloseDialog();
                        }));
                        break;
                    }
            }
        }


        /// <summary>
        /// Picks the dialog from the error code carried in the utility, and codes other than the
        /// three listed show nothing. Both space errors are skipped in the freemium version.
        /// </summary>
        private void ShowCommonDialog(BIUCore.Event.ShowDialogEventArgs e)
        {
            bool isNullRef = e == null;

            if (isNullRef || e.ActionUtility == null)
                return;

            var commonDialogActionUtility = (CommonDialogActionUtility)e.ActionUtility;

            ErrorCode errorCode = commonDialogActionUtility.ErrCode;

            switch (errorCode)
            {
                case ErrorCode.mdisc_read_not_supported:
                    {
                        ShowUnsupportedMilleniaDisc(errorCode);
                        break;
                    }
                case ErrorCode.cloud_not_enough_space:
                    {
                        if (!AppSettings.Instance.IsFreemiumVersion)
                        {
                            ShowCloudSpaceIsFull(errorCode);
                        }
                        break;
                    }
                case ErrorCode.np_not_enough_space:
                    {
                        if (!AppSettings.Instance.IsFreemiumVersion)
                        {
                            GotoIAMPage(commonDialogActionUtility.CurJob);
                        }
                        break;
                    }
            }
        }


        #region Dialog
        /// <summary>
        /// Builds the text and records the error event on the calling thread; only the dialog is
        /// queued to the UI thread, so the caller does not wait for it.
        /// </summary>
        private void ShowUnsupportedMilleniaDisc(ErrorCode errorCode = ErrorCode.mdisc_read_not_supported)
        {
            string heading = ResourceProvider.LoadString("IDS_BACKUP_FAILED");
            string description = ResourceProvider.LoadString("IDS_MDISC_CAPABILITY_MESSAGE");
            description = ApplicationUtility.ComposeErrorStringWithCode(errorCode, description);

            string yes = ResourceProvider.LoadString("IDS_YES");
            string no = null;
            string cancel = null;

            Common.AnalyticsHelper.TrackErrorEvent("Application", "Error%20Displayed", (int)errorCode);
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                TaskDialogHelper.ShowTaskDialog(heading, description, yes, no, cancel);
            }));
        }

        /// <summary>
        /// Offers an upgrade after a cloud backup runs out of space; only the upgrade answer, a
        /// true dialog result, opens the cloud account upgrade view.
        /// </summary>
        private void ShowCloudSpaceIsFull(ErrorCode errorCode = ErrorCode.cloud_not_enough_space)
        {
            string heading = ResourceProvider.LoadString("IDS_BACKUP_FAILED");
            string description = ResourceProvider.LoadString("IDS_RECOMMEND_CLOUD_UPGRADE");
            description = ApplicationUtility.ComposeErrorStringWithCode(errorCode, description);

            string yes = ResourceProvider.LoadString("IDS_UPGRADE");
            string no = ResourceProvider.LoadString("IDS_CANCEL");
            string cancel = null;
            Common.AnalyticsHelper.TrackErrorEvent("Application", "Error%20Displayed", (int)errorCode);
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                // window_OnlineNotEnoughSpace is filled through ref while the dialog is open, and
                // CloseDialog uses it to close the dialog from the job side.
                bool? dialogResult = TaskDialogHelper.ShowTaskDialog(heading, description, yes, no, cancel, ref window_OnlineNotEnoughSpace);
                if (dialogResult == true)
                {
                    UpgradeSettingInfo upgradeInfo = new UpgradeSettingInfo { EventName = "Upgrade%20via%20not%20enough%20storage%20popup", Condition = UpgradeSettingInfo.Conditions.Cloud, Target = JobTarget.Online };
                    ViewController.Instance.GotoAccountUpgradeView(upgradeInfo, true);
                }
                // Cleared after the dialog returns, so a later CloseDialog finds nothing to close.
                window_OnlineNotEnoughSpace = null;
            }));
        }

        /// <summary>
        /// Builds upgrade details from the job. Backup jobs supply schedule, creator, target,
        /// encryption and compression; sync jobs supply only schedule and creator. A null job or
        /// any other type sends an empty UpgradeSettingInfo.
        /// </summary>
        private void GotoIAMPage(Job job)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                UpgradeSettingInfo upgradeInfo = new UpgradeSettingInfo();
                if (job != null && job.Type == JobType.Backup)
                {
                    var backupJob = job as BackupJob;
                    upgradeInfo.EventName = "Upgrade%20via%20schedule";
                    upgradeInfo.Creator = UpgradeSettingInfo.JobCreator.Backup;
                    upgradeInfo.ScheduleType = backupJob.JobScheduleOption.ScheduleType;
                    upgradeInfo.Target = backupJob.JobTarget;
                    upgradeInfo.IsEncryption = backupJob.Option.IsNeedPassword;
                    upgradeInfo.CompressionType = backupJob.Option.CompressLevel;
                }
                else if (job != null && job.Type == JobType.Sync)
                {
                    var syncJob = job as SyncJob;
                    upgradeInfo.EventName = "Upgrade%20via%20schedule";
                    upgradeInfo.ScheduleType = syncJob.JobScheduleOption.ScheduleType;
                    upgradeInfo.Creator = UpgradeSettingInfo.JobCreator.Sync;
                }

                ViewController.Instance.GotoAccountUpgradeView(upgradeInfo, true);
            }));
        }

        /// <summary>
        /// Null args return before the try and leave the result untouched. After that, finally
        /// always answers Cancel, even on the early return for a missing size or after an
        /// exception, so the job does not go on after a low-space notice.
        /// </summary>
        private void ShowNotEnoughSpaceDialog(BIUCore.Event.ShowDialogEventArgs e)
        {
            bool isNullRef = e == null;

            if (isNullRef || e.ActionUtility == null)
                return;

            try
            {
                var utility = (BIUCore.Event.ODDBackupActionUtility)e.ActionUtility;
                // A null Message2 returns at once, and the finally block still answers Cancel.
                if (utility.Messages.Message2 == null) //dvd case
                    return;

                string heading = "Ellemex BackItUp";
                string description = ResourceProvider.LoadString("IDS_NOTENOUGHSPACEINFO");
                // Message2 is parsed as a long and formatted by ToFileSize. For example, a value
                // of "abc" throws a FormatException, which is logged, and the result is still
                // Cancel.
                string size = long.Parse(utility.Messages.Message2).ToFileSize();
                // [SIZE] in the resource text is the placeholder for the formatted size.
                description = description.Replace("[SIZE]", size);

                string close = ResourceProvider.LoadString("IDS_APP_CLOSE");
                // Invoke keeps the job thread waiting until the user closes the dialog; only the
                // close label is filled, and the other two are empty strings.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    TaskDialogHelper.ShowTaskDialog(heading, description, string.Empty, close, string.Empty);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("exception", ex);
            }
            finally
            {
                e.ResultCode = BIUCore.Native.ShowDialogResult.Cancel;
            }
        }

        /// <summary>
        /// Asks the user for another target when the backup target is missing. A chosen folder goes
        /// back through the utility's UserSelectedNewFolder, while finally sets the result code to
        /// Cancel after the null checks, even when BKSource is null.
        /// </summary>
        private void ShowMissingBackupTargetDialog(BIUCore.Event.ShowDialogEventArgs e)
        {
            bool isNullRef = e == null;

            if (isNullRef || e.ActionUtility == null)
                return;

            try
            {
                var utility = (MissingBackupTargetDialogActionUtility)e.ActionUtility;
                if (utility.BKSource == null)
                    return;
                string heading = ResourceProvider.LoadString("IDS_TASK_SELECT_ANOHTER_TARGET");
                string description = ResourceProvider.LoadString("IDS_TASK_TARGET_NOT_FOUND");
                string yes = ResourceProvider.LoadString("IDS_RETRY");
                string no = ResourceProvider.LoadString("IDS_CANCEL");
                string cancel = null;
                // A plain Replace fills {0} with the target folder, so any other braces in the
                // resource text stay as they are.
                description = description.Replace("{0}", utility.TargetFolder);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    bool? dialogResult = TaskDialogHelper.ShowTaskDialog(heading, description, yes, no, cancel);
                    if (dialogResult == true)
                    {
                        // The browse prompt reuses the description text; if the user does not pick
                        // Retry, UserSelectedNewFolder is left as it was.
                        utility.UserSelectedNewFolder = PathHelper.BrowseFolder(description, string.Empty);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("exception", ex);
            }
            finally
            {
                e.ResultCode = BIUCore.Native.ShowDialogResult.Cancel;
            }
        }

        #endregion


    }
}
