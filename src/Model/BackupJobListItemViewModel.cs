/*
 * View model for one backup job row in a list. It turns a core BackupJob's live status into
 * bindable properties and row commands. The constructor subscribes to the job's JobStatus
 * PropertyChanged. Progress-type changes update the percentage and description text, and UIState
 * changes switch the progress panel and the error indicator. Each command acts on the view model
 * found in the clicked Button's DataContext: it toggles activation, runs the job, opens the editor
 * through Prism region navigation, or force-stops the job with tracking. Dispose removes the
 * status subscription; until then the job's status holds a reference to this instance through the
 * handler.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;

using BackItUp.Infrastructure;
using BackItUp.Infrastructure.CommonUtility;
using BackItUp.Infrastructure.Extensions;
using BackItUp.Infrastructure.Navigation;
using BackItUp.NLogger;

using BIU = BIUCore;

using Const = Utilities.Common.StringConstant;

namespace BackItUp.Modules.Backup.Model
{
    public class BackupJobListItemViewModel : ViewModelBase,IDisposable
    {
        #region Ctor
        public BackupJobListItemViewModel(BIU.Models.BackupJob backupJob, IEventAggregator eventAggregator)
        {
            // Only the aggregator is checked. A null backupJob fails with a NullReferenceException
            // at the subscription two steps below.
            if (eventAggregator == null)
                throw new ArgumentNullException(@"eventAggregator");

            EventAggregator = eventAggregator;

            _backupJob = backupJob;
            _backupJob.JobStatus.PropertyChanged += new PropertyChangedEventHandler(JobStatus_PropertyChanged);

            // This runs after the subscription, so any property changes raised by RefreshState
            // inside it reach JobStatus_PropertyChanged.
            SetJobInitialStatus();

            // Error visibility is computed once here and then again only on each UIState change.
            this.ErrorVisibility = this.GetIsErrorVisibility();
            InitCommand();
        }
        #endregion

        #region Override methods

        public override void Loaded(object sender, RoutedEventArgs e)
        {
            base.Loaded(sender, e);
        }

        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handles status changes. Progress-type changes are applied only when TotalCount is above
        /// zero, so a job whose files are not yet counted keeps its previous values. UIState
        /// recomputes the running panel and the error indicator. Other property names are ignored.
        /// </summary>
        void JobStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Progress":
                case "RemainingTime":
                case "RemainingSize":
                case "TotalSize":
                case "FinishedCount":
                case "TotalCount":
                    {                      
                        if (this._backupJob.JobStatus.TotalCount > 0)
                        {
                            this.JobProgress = _backupJob.JobStatus.Progress;
                            // Assigning raises the change notification; the getter builds the text
                            // again on read anyway.
                            this.JobProgressDescription = GetProgressDescription();                         
                        }
                        break;
                    }
                case "UIState":
                    {
                        if (this._backupJob.GetIsJobRealRunning())
                        {
                            this.IsProgressBarPanelVisible = Visibility.Visible;
                        }
                        else
                        {
                            // Hidden rather than Collapsed keeps the panel's layout space reserved
                            // when the job is not running.
                            this.IsProgressBarPanelVisible = Visibility.Hidden;
                        } 
                        this.ErrorVisibility = this.GetIsErrorVisibility();
                        break;
                    }
            }
        }

        /// <summary>
        /// Visible only when the job has an Error whose code is not Common_None. A null job or a
        /// null Error gives Collapsed.
        /// </summary>
        Visibility GetIsErrorVisibility()
        {
            if (_backupJob == null)
                return Visibility.Collapsed;

            if (_backupJob.Error == null)
                return Visibility.Collapsed;

            Visibility tmp = Visibility.Visible;
            if (_backupJob.Error.ErrorCode == BIU.Error.ErrorCode.Common_None)
            {
                tmp = Visibility.Collapsed;
            }

            return tmp;
        }
        #endregion

        #region Private methods
        void InitCommand()
        {
            // All four commands share the base class CanExcute predicate, and each handler expects
            // the clicked Button as its parameter.
            ToggleStatusCommand = new DelegateCommand<Object>(OnToggleStatus, base.CanExcute);
            RunNowCommand = new DelegateCommand<Object>(OnRunNow, base.CanExcute);
            EditCommand = new DelegateCommand<Object>(OnEdit, base.CanExcute);
            CancelCommand = new DelegateCommand<Object>(OnCancel, base.CanExcute);
        }

        /// <summary>
        /// Uses the same running test as the UIState branch of the status handler, so the row
        /// starts in the state it would show after a UIState change.
        /// </summary>
        void SetJobInitialStatus()
        {            
            if (this._backupJob.GetIsJobRealRunning())
            {
                this.IsProgressBarPanelVisible = Visibility.Visible;
            }
            else
            {
                this.IsProgressBarPanelVisible = Visibility.Hidden;                
            }
            
            this._backupJob.JobStatus.RefreshState();
        }

        /// <summary>
        /// Builds the status text. ODD jobs show the percentage plus a step name, or the burn phase
        /// with its own percentage. Other jobs show the percentage, finished and total files, and a
        /// throttled remaining-time estimate. An exception is logged, and whatever text was built
        /// up to that point is returned.
        /// </summary>
        String GetProgressDescription()
        {
            String result = String.Empty;

            try
            {
                if (_backupJob.JobTarget == BIU.Models.JobTarget.ODD)
                {
                    // ODD steps not listed here leave the text empty.
                    switch (_backupJob.JobStatus.ODDBackupStep)
                    {
                        case BIU.Native.ODDBackupStep.FilesCopy:
                            {
                                // Example: progress 40 while copying gives "40%, " followed by the
                                // localized IDS_COPYING string.
                                result = String.Format("{0}%, {1}", _backupJob.JobStatus.Progress, Utilities.Common.ResourceProvider.LoadString("IDS_COPYING"));
                                break;
                            }
                        case BIU.Native.ODDBackupStep.FilesCompress:
                            {
                                result = String.Format("{0}%, {1}", _backupJob.JobStatus.Progress, Utilities.Common.ResourceProvider.LoadString("IDS_COMPRESSING"));
                                break;
                            }
                        case BIU.Native.ODDBackupStep.FilesBurn:
                            {
                                result = String.Format("{0}%, {1} {2}%", _backupJob.JobStatus.Progress, _backupJob.JobStatus.BurningPhase, _backupJob.JobStatus.BurningPhaseProgress);
                                break;
                            }
                    }
                }
                else
                {
                    // Example: progress 25 with 10 of 40 files gives "25%, 10 / 40 " followed by
                    // the singular or plural file word chosen by TotalCount.
                    result = String.Format("{0}%, {1} / {2} {3}",
                        _backupJob.JobStatus.Progress,
                        _backupJob.JobStatus.FinishedCount,
                        _backupJob.JobStatus.TotalCount,
                        Utilities.Common.Utility.GetSingularOrPluralString(_backupJob.JobStatus.TotalCount, "IDS_1_FILE", "IDS_N_FILES"));


                    // RemainingTime is read as a count of seconds.
                    TimeSpan ts = TimeSpan.FromSeconds(_backupJob.JobStatus.RemainingTime);

                    // GetEstimatedTime may change the frequency type through ref, and the updated
                    // value decides below whether the shown estimate is renewed.
                    JobExtension.RefreshFrequencyType refreshFrequencyType = JobExtension.RefreshFrequencyType.TimeInhour;
                    string estimatedTimeStr = JobExtension.GetEstimatedTime(ts, ref refreshFrequencyType);

                    if (!String.IsNullOrEmpty(estimatedTimeStr))
                    {
                        result += ", ";
                        // Until a refresh is due, judged by the frequency type and the last update
                        // time, the estimate text cached on the JobStatus is repeated unchanged.
                        if (!JobExtension.IsNeedRefreshEstimatedTimeOnUI(refreshFrequencyType, this.BackupJob.JobStatus.LastEstimatedUpdateTime))
                        {
                            result += this.BackupJob.JobStatus.LastEstimatedTimeOnUI;
                        }
                        else
                        {
                            // The cache lives on the job's shared JobStatus, so other view models
                            // bound to the same job read it too.
                            this.BackupJob.JobStatus.LastEstimatedUpdateTime = DateTime.Now;
                            this.BackupJob.JobStatus.LastEstimatedTimeOnUI = Utilities.Common.ResourceProvider.LoadString("IDS_REMAIN_TIME");
                            this.BackupJob.JobStatus.LastEstimatedTimeOnUI += " " + estimatedTimeStr;

                            result += this.BackupJob.JobStatus.LastEstimatedTimeOnUI;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error(@"GetProgressDescription exception", ex);
            }

            return result;
        }

        /// <summary>
        /// Uses the button's view model rather than this instance. A non-Button parameter or a
        /// missing job does nothing. An active job is deactivated; an inactive one is activated.
        /// </summary>
        void OnToggleStatus(Object obj)
        {
            Button btn = obj as Button;
            if (btn == null)
                return;

            BackupJobListItemViewModel tmp = btn.DataContext as BackupJobListItemViewModel;
            if ( tmp != null && tmp.BackupJob != null)
            {
                if (tmp.BackupJob.IsActived == true)
                {
                    BIU.DataManager.UIJobManagerInstance.DeactiveJob(tmp.BackupJob);
                    return;
                }
                BIU.DataManager.UIJobManagerInstance.ActiveJob(tmp.BackupJob);
            }

        }

        void OnRunNow(Object obj)
        {
            Button btn = obj as Button;
            if (btn == null)
                return;

            BackupJobListItemViewModel tmp = btn.DataContext as BackupJobListItemViewModel;
            if ( tmp != null && tmp.BackupJob != null)
            {
                // Starting the job is left to JobUtility; this handler only finds the job.
                JobUtility.StartOneJobCommand(tmp.BackupJob);
            }
        }

        void OnEdit(Object obj)
        {
            Button btn = obj as Button;
            if (btn == null)
                return;

            BackupJobListItemViewModel tmp = btn.DataContext as BackupJobListItemViewModel;
            if (tmp == null || tmp.BackupJob == null)
            {
                return;
            }
            // RegionManager is filled by the MEF Import below and is null if composition did not
            // satisfy it.
            IRegion mainRegion = RegionManager.Regions["MainRegion"];
            // Registers BackupSourcesView in MainRegion before navigating to it by its relative
            // name.
            ViewController.Instance.AddView("MainRegion", "BackupSourcesView", typeof(BackupSourcesView));

            Uri uri = new Uri("BackupSourcesView", UriKind.Relative);

            Infrastructure.Navigation.NavigationParameters naviParameters = new Infrastructure.Navigation.NavigationParameters();
            // Editing passes the existing job as OriginalJob and a freshly created backup job as
            // TempJob. The as cast gives null if CreateNewJob returns something other than a
            // BackupJob.
            var backupNaviInfo = new Infrastructure.Navigation.BackupNaviInfo()
            {
                IsCreateNew = false,
                OriginalJob = tmp.BackupJob,
                TempJob = (BIU.Models.Job.CreateNewJob(BIU.Models.JobType.Backup) as BIU.Models.BackupJob)
            };

            naviParameters.Add(Const.PARAM_KEY_BACKUP_JOBUTILITY, backupNaviInfo);
            mainRegion.RequestNavigate(uri, naviParameters);
        }

        void OnCancel(Object obj)
        {
            Button btn = obj as Button;
            if (btn == null)
                return;

            BackupJobListItemViewModel tmp = btn.DataContext as BackupJobListItemViewModel;
            if ( tmp != null && tmp.BackupJob != null)
            {
                // Four tracking values chosen by job type; the remaining constructor arguments are
                // zeros and empty strings.
                var ellemexGuideTrackingValues = JobUtility.JobTypeToEllemexGuideCancelOperation(tmp.BackupJob.Type);

                var ellemexGuideTracking =
                    new BackItUp.Infrastructure.Models.EllemexGuideTracking(
                        ellemexGuideTrackingValues.Item1,
                        ellemexGuideTrackingValues.Item2,
                        ellemexGuideTrackingValues.Item3,
                        ellemexGuideTrackingValues.Item4,
                        0,
                        0,
                        string.Empty,
                        string.Empty);

                // Tracking is sent from the callback handed to ForceStop, so whether and when it
                // is sent depends on that manager invoking the callback.
                BIU.DataManager.UIJobManagerInstance.ForceStop(tmp.BackupJob,
                                                               () =>
                                                               {
                                                                   Infrastructure.EllemexAPIWrapper.EllemexGuideHelper.
                                                                       SendEllemexGuideTracking(ellemexGuideTracking);
                                                               });
            }
        }
        #endregion

        #region Properties

        [Import]
        public IRegionManager RegionManager { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public BIU.Models.BackupJob BackupJob
        {
            get
            {
                return _backupJob;
            }
        }

        public String AccountName
        {
            get
            {
                // Localized label, a colon, then the job option's online user email. A null Option
                // throws a NullReferenceException here.
                return Utilities.Common.ResourceProvider.LoadString("IDS_CLOUD_ACCOUNT") + @":" + this.BackupJob.Option.OnlineUserEmail;
            }
        }

        /// <summary>
        /// Backs IsRunning and IsDeleteJobEnabled. There is no equality check, so every assignment
        /// notifies all three properties.
        /// </summary>
        public Visibility IsProgressBarPanelVisible
        {
            get{ return _isProgressBarPanelVisible;}
            set
            {
                _isProgressBarPanelVisible = value;
                RaisePropertyChanged("IsProgressBarPanelVisible");
                RaisePropertyChanged("IsDeleteJobEnabled");
                RaisePropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// Read-only mirror of the panel state: true while the progress panel is Visible.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                if (IsProgressBarPanelVisible == Visibility.Visible)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Deleting is allowed only while the progress panel is not Visible.
        /// </summary>
        public bool IsDeleteJobEnabled
        {
            get
            {
                if (IsProgressBarPanelVisible == Visibility.Visible)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// A zero backing value counts as not loaded, so each read while it is zero reloads it from
        /// the job; an assigned 0 does not stay while the job reports progress.
        /// </summary>
        public int JobProgress
        {
            get
            {
                if (_jobProgress == 0)
                {
                    _jobProgress = _backupJob.JobStatus.Progress;
                }

                return _jobProgress;
            }

            set
            {
                _jobProgress = value;
                RaisePropertyChanged("JobProgress");
            }
        }

        public String JobProgressDescription
        {
            get
            {
                // Every read rebuilds the text, overwriting any value the setter stored; the
                // setter's main effect is its notification.
                _jobProgressDescription = GetProgressDescription();
                
                return _jobProgressDescription;
            }
            
            set
            {
                _jobProgressDescription = value;
                RaisePropertyChanged("JobProgressDescription");
            }
        }

        public Visibility ErrorVisibility
        {
            get 
            { 
                return errorVisibility; 
            }
            set 
            { 
                errorVisibility = value;
                RaisePropertyChanged("ErrorVisibility");
            }
        }

        public ICommand ToggleStatusCommand { get; private set; }

        public ICommand RunNowCommand { get; private set; }

        public ICommand EditCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
        #endregion

        #region IDisposable.Dispose
        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path skips unsubscribing because the job may already have been
            // finalized. A second explicit call removes a handler that is no longer attached,
            // which does nothing.
            if (!disposing)
                return;

            // free managed resources
            _backupJob.JobStatus.PropertyChanged -= new PropertyChangedEventHandler(JobStatus_PropertyChanged); 
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~BackupJobListItemViewModel()
        {
            // Passes false, so finalization removes nothing from the job.
            Dispose(false);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set once in the constructor; every status read and command in this class goes through
        /// it.
        /// </summary>
        private BIU.Models.BackupJob _backupJob = null;

        /// <summary>
        /// Matches the not-running branch until SetJobInitialStatus decides the real state.
        /// </summary>
        private Visibility _isProgressBarPanelVisible = Visibility.Hidden;

        /// <summary>
        /// Zero doubles as the not-loaded marker used by the JobProgress getter.
        /// </summary>
        private int _jobProgress = 0; 

        private String _jobProgressDescription = null;

        private Visibility errorVisibility = Visibility.Collapsed;
        #endregion
    }
}
