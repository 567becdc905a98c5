/*
 * Shows the target-location step of backup job creation and keeps one UserControlTargetSelection
 * in step with BackupTargetViewModel. On load it forwards the event to the view model, builds the
 * selection control from the job's BackupNaviInfo when the stack panel is empty, and binds the
 * control's error text to the view model's ErrorMessage. Every target path change clears that
 * message; the handler is removed on unload and added again on the next load. The forward click
 * copies the control's path and target type into the view model and records an analytics event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using BackItUp.Common;
using BIUCore;
using BIUCore.Models;
using BackItUp.Infrastructure;
using Utilities.Common;
using BackItUp.Infrastructure.CommonUtility;
using Microsoft.Practices.Prism.Regions;
using OnlineService.Interface;
using BackItUp.Infrastructure.Navigation;
using BackItUp.NLogger;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    ///  UI part of Backup Job creation "Target Location Step"
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupTargetView : UserControl, BackItUp.Infrastructure.Interface.ICleanup
    {
        /// <summary>
        /// The one selection control this view creates and listens to; it stays null until
        /// AddTargetPath runs, so handlers check it before use.
        /// </summary>
        private UserControlTargetSelection userControlTrgPath = null;
        private TextBlock textBlockErrorMsg = null;
        /// <summary>
        /// Tells InitTargetData whether AddTargetPath has just subscribed to TargetPathChanged, so
        /// the handler is not attached twice in one load.
        /// </summary>
        private bool isTargetPathChangedEventAdded = false;


        #region constructors
        public BackupTargetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is held as the DataContext, so this getter returns null whenever the
        /// DataContext holds anything else.
        /// </summary>
        [Import]
        public BackupTargetViewModel ViewModel
        {
            get { return DataContext as BackupTargetViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Control's event

        /// <summary>
        /// Errors are logged and not rethrown, so a failing step leaves the page partly set up but
        /// still shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupTargetSelection);

                if (ViewModel != null)
                {
                    ViewModel.Loaded(sender, e);
                }

                InitTargetData();

                // The binding is built in code because the selection control is created at
                // runtime; the message it shows comes from the view model and the text block only
                // displays it.
                System.Windows.Data.Binding bindingErrorMessage = new System.Windows.Data.Binding("ErrorMessage");
                bindingErrorMessage.Source = ViewModel;

                if (userControlTrgPath != null && userControlTrgPath.textBlockErrorMsg != null)
                {
                    userControlTrgPath.textBlockErrorMsg.SetBinding(TextBlock.TextProperty, bindingErrorMessage);
                }

            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("UserControl_Loaded", ex);
            }


        }

        /// <summary>
        /// The handler is removed here because InitTargetData adds it again on every load;
        /// otherwise each reload would stack one more subscription.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (userControlTrgPath != null)
            {
                userControlTrgPath.TargetPathChanged -= userControlTrgPath_TargetPathChanged;
            }


            if (ViewModel != null)
            {
                ViewModel.Unloaded(sender, e);
            }
        }

        /// <summary>
        /// Any target not matched below, such as INTERNALDISK or NONE, keeps the internal HDD
        /// label.
        /// </summary>
        private void ActionWrap_GoForwardClick(object sender, RoutedEventArgs e)
        {
            //Record telemetry data: Target selection
            if (ViewModel != null && stackPanelNewTargetUC.Children.Count > 0)
            {
                // The first child of the stack panel is the control made by AddTargetPath; its
                // path and type overwrite the view model's values before the event is recorded.
                var uc = stackPanelNewTargetUC.Children[0] as UserControlTargetSelection;
                this.ViewModel.TargetPath = uc.TargetPath;
                this.ViewModel.JobTarget = uc.UserControlTrg.JobTargetType;

                string eventLabel = "Target%20selection%20screen%20internal%20HDD";
                switch (ViewModel.JobTarget)
                {
                    case JobTarget.OpticalDrive:
                        eventLabel = "Target%20selection%20screen%20ODD";
                        break;
                    case JobTarget.NetworkDrive:
                        eventLabel = "Target%20selection%20screen%20NAS";
                        break;
                    case JobTarget.ExternalDisk:
                        eventLabel = "Target%20selection%20screen%20external%20HDD";
                        break;
                    case JobTarget.BackItUpOnlineStorage:
                        eventLabel = "Target%20selection%20screen%20Online%20Storage";
                        break;
                }
                AnalyticsHelper.TrackEvent("FileBackupJob",
                    eventLabel);
            }
        }

        private void ActionWrap_GoBackClick(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region functions
        /// <summary>
        /// To initial the TargetUC from the Job Inofrmation.
        /// </summary>
        private void InitTargetData()
        {
            // Seeds the selection control from the job data already in the view model and sets up
            // its navigation info and change handler.
            try
            {
                string backupPath = string.Empty;
                JobTarget jobTarget = JobTarget.NONE;

                jobTarget = ViewModel.JobTarget;
                backupPath = ViewModel.TargetPath;

                // Reset on each load so the check below can tell whether AddTargetPath ran this
                // time and already subscribed.
                isTargetPathChangedEventAdded = false;

                // At least add one entry.
                if (stackPanelNewTargetUC.Children.Count == 0)
                {
                    // Only the first load of this view instance creates the control; later loads
                    // reuse the child that is still in the panel.
                    AddTargetPath(backupPath, jobTarget);
                }
                if (userControlTrgPath != null)
                {
                    BackupNaviInfo naviInfo = ViewModel.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                    userControlTrgPath.SetNavigationParam(naviInfo);
                }

                if (userControlTrgPath != null && !isTargetPathChangedEventAdded)
                {
                    // Reached on a reload, where the control already exists but its handler was
                    // removed in UserControl_Unloaded.
                    userControlTrgPath.TargetPathChanged += new TargetPathChangedEventHandler(userControlTrgPath_TargetPathChanged);
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("InitTargetData", ex);
            }
        }

        /// <summary>
        /// To add target location
        /// </summary>
        /// <param name="path"></param>
        private void AddTargetPath(string path, JobTarget JobTargetType)
        {
            try
            {
                BackupNaviInfo naviInfo = ViewModel.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                // The control receives the same BackupNaviInfo the view model reads from its
                // navigation parameters.
                userControlTrgPath = new UserControlTargetSelection(naviInfo);
                textBlockErrorMsg = userControlTrgPath.textBlockErrorMsg;

                if (userControlTrgPath == null)
                {
                    return;
                }

                // An empty path leaves the control in its default state; only a stored path is
                // pushed into it.
                if (string.IsNullOrEmpty(path) == false)
                {
                    userControlTrgPath.updateTargetPath(path, JobTargetType);
                }

                userControlTrgPath.HorizontalAlignment = HorizontalAlignment.Stretch;
                userControlTrgPath.VerticalAlignment = VerticalAlignment.Top;
                userControlTrgPath.Margin = new Thickness(0, 0, 0, 5);


                // Index counts from 1, so the first control added to an empty panel gets index 1.
                userControlTrgPath.Index = stackPanelNewTargetUC.Children.Count + 1;

                // NONE leaves the control's own default target type untouched.
                if (JobTargetType != JobTarget.NONE)
                    userControlTrgPath.JobTargetType = JobTargetType;

                stackPanelNewTargetUC.Children.Add(userControlTrgPath);

                userControlTrgPath.TargetPathChanged += new TargetPathChangedEventHandler(userControlTrgPath_TargetPathChanged);
                isTargetPathChangedEventAdded = true;

                // Called once by hand so the view model's ErrorMessage is cleared for the starting
                // path, just as a later change would clear it.
                userControlTrgPath_TargetPathChanged(userControlTrgPath.TargetPath);

                // Exceptions here are logged at Debug level only, so a failed add leaves the panel
                // empty without any error shown.
                scrollViewerNewTargetUC.ScrollToBottom();
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Debug("AddTargetPath", ex);
            }
        }

        /// <summary>
        /// Runs on each path change reported by the selection control and clears the error message
        /// so stale text is not left in the bound text block.
        /// </summary>
        private void userControlTrgPath_TargetPathChanged(string p)
        {
            if (ViewModel != null)
            {
                ViewModel.ErrorMessage = string.Empty;
            }

            JobTarget jobTarget = userControlTrgPath.JobTargetType;
        }

        #endregion

        #region ICleanup

        /// <summary>
        /// A finalizer run only marks this view as done; it does not touch the view model.
        /// </summary>
        ~BackupTargetView()
        {
            Cleanup(false);
        }

        /// <summary>
        /// Cleans up the view model once and suppresses the finalizer, since that work is then
        /// finished.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once set, later Cleanup calls return at once, so the view model is cleaned up no more
        /// than once through this view.
        /// </summary>
        bool _alreadyDisposed;
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed)
            { return; }

            if (isCleanup)
            {
                if (ViewModel != null)
                {
                    ViewModel.Cleanup();
                }
            }

            _alreadyDisposed = true;
        }

        #endregion
    }
}
