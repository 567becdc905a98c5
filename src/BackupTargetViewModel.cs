/*
 * Backs the target-location step of backup job creation: it holds the chosen target path and type,
 * writes them into the shared BackupNaviInfo job, and decides whether the wizard may move on.
 * OnNavigatedTo stores the navigation parameters and journal; Loaded, SaveData, GetIsCanForward
 * and Icon all read the BackupNaviInfo found there, so navigation must reach this view model
 * before those run. Going forward saves the data, checks the target against the sources, the
 * account and, for optical drives, a license limit, then navigates MainRegion to BackupOptionView
 * with the same parameters. Going back saves and returns through the journal, or to the home view
 * when that is impossible.
 */
using System;
using System.Windows.Input;
using System.ComponentModel.Composition;
using BackItUp.Infrastructure;
using BackItUp.NLogger;
using BackItUp.Common;
using Utilities.Common;
using BIUCore;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Navigation;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.CommonUtility;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using BIUCore.Models;
using OnlineService.Models;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    ///  Business Logic of Backup Job creation "Target Location Step"
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BackupTargetViewModel : ViewModelBase, IViewInfo, INavigationAware, INavigationExtension, ICleanup
    {
        #region private Vars

        private bool canEditName = true;
        private string _targetPath = string.Empty;
        /// <summary>
        /// Set in OnNavigatedTo; while it is null OnGoForward does nothing and OnGoBack goes
        /// straight to the home view.
        /// </summary>
        private IRegionNavigationJournal navigationJournal = null;
        private JobTarget _jobTarget = JobTarget.NONE;
        /// <summary>
        /// Copied from BackupNaviInfo.IsCreateNew in Loaded.
        /// </summary>
        private bool _isCreateNew = false;     // to identify: is to create new Job, or to modify Job.
        private string _toUpgradeDesc = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// MEF builds this view model with the event aggregator; a null one throws
        /// ArgumentNullException, so EventAggregator can be used later without checks.
        /// </summary>
        [ImportingConstructor]
        public BackupTargetViewModel(IEventAggregator eventAggregator)
        {
            if (eventAggregator == null)
                throw new ArgumentNullException("eventAggregator");

            this.EventAggregator = eventAggregator;
            InitCommands();
        }

        #endregion

        #region Properties

        [Import]
        public Microsoft.Practices.Prism.Regions.IRegionManager RegionManager { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        #region Commands

        /// <summary>
        /// Gets the GoBack command.
        /// </summary>
        public ICommand GoBackCommand { get; private set; }

        /// <summary>
        /// Gets the GoForward command.
        /// </summary>
        public ICommand GoForwardCommand { get; private set; }


        #endregion

        // to make the Job Name readonly
        public bool CanEditName
        {
            get { return this.canEditName; }
            set
            {
                this.canEditName = value;
                RaisePropertyChanged("CanEditName");
            }
        }

        /// <summary>
        /// The view writes this from its selection control before going forward; SaveData copies
        /// it, minus any cloud root, into the job.
        /// </summary>
        public string TargetPath
        {
            get { return _targetPath; }
            set
            {
                _targetPath = value;
                RaisePropertyChanged("TargetPath");
            }
        }

        public JobTarget JobTarget
        {
            get
            {
                return _jobTarget;
            }
            set
            {
                _jobTarget = value;
                RaisePropertyChanged("JobTarget");
            }
        }

        public bool IsCreateNew
        {
            get { return _isCreateNew; }
            private set
            {
                _isCreateNew = value;
                RaisePropertyChanged("IsCreateNew");
            }
        }

        public string ToUpgradeDesc
        {
            get
            {
                return _toUpgradeDesc;
            }
            set
            {
                _toUpgradeDesc = value;
                RaisePropertyChanged("ToUpgradeDesc");
            }
        }

        /// <summary>
        /// Bound by the view to the selection control's error text; Loaded and every target path
        /// change reset it to empty.
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// Variable to save the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                this.errorMessage = value;
                this.RaisePropertyChanged("ErrorMessage");
            }
        }

        #endregion

        #region override of Loaded and Unloaded
        /// <summary>
        /// Publishes CurrentViewUpdatedEvent with this view model so listeners see the current
        /// step, then takes IsCreateNew from the job info stored under PARAM_KEY_BACKUP_JOBUTILITY.
        /// </summary>
        public override void Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Loaded(sender, e);

            this.EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);

            BackupNaviInfo jobUtility = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            this.IsCreateNew = jobUtility.IsCreateNew;

            this.ErrorMessage = string.Empty;
        }

        public override void Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Both commands use the base class CanExcute, so enabling them depends on ViewModelBase
        /// rather than on this step's data.
        /// </summary>
        private void InitCommands()
        {
            this.GoBackCommand = new DelegateCommand<object>(OnGoBack, base.CanExcute);
            this.GoForwardCommand = new DelegateCommand<object>(OnGoForward, base.CanExcute);
        }

        /// <summary>
        /// Data is saved before leaving so the job keeps the target even when the user steps back.
        /// </summary>
        private void OnGoBack(object parameter)
        {
            SaveData();

            if (this.navigationJournal != null)
            {
                if (this.navigationJournal.CanGoBack)
                {
                    this.navigationJournal.GoBack();
                    return;
                }
            }
            else
            {
                LogHelper.UILogger.Debug("navigationJournal is NULL");
            }

            // Reached when there is no journal or it cannot go back.
            ViewController.Instance.GotoHomeView(null);
        }

        /// <summary>
        /// Without a journal the command returns before saving anything.
        /// </summary>
        private void OnGoForward(object parameter)
        {
            if (this.navigationJournal == null)
            {
                LogHelper.UILogger.Debug("navigationJournal is NULL");
                return;
            }

            // SaveData must run before GetIsCanForward, because the checks read the job's
            // TargetPath and JobTarget that SaveData has just written.
            SaveData();

            bool isPass = GetIsCanForward();
            if(isPass == false)
            {
                return;
            }

            BackupNaviInfo jobUtility = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (jobUtility == null)
            {
                return;
            }
            // Optical drive targets try to activate the license limitation for that target; a
            // false result keeps the user on this page.
            if (jobUtility.TempJob.JobTarget == JobTarget.OpticalDrive)
            {
                var hasActivated = BackItUp.Infrastructure.EllemexAPIWrapper.EllemexLicenseManager.Instance.SimpleActivateLicenseLimitation(Ellemex.License.LicenseLimitationId.BKUP_ODD_LIMITATION_ID, Ellemex.License.GetLimitation_Flag.GetLimitation_INACTIVE_ONLY);
                LogHelper.UILogger.DebugFormat("Activation result: {0}", hasActivated.ToString());
                if (false == hasActivated)
                {
                    return;
                }
            }


            // Registers BackupOptionView in MainRegion and navigates there, passing on the same
            // parameters so the next step sees the same BackupNaviInfo.
            ViewController.Instance.AddView("MainRegion", "BackupOptionView", typeof(BackupOptionView));
            Uri uri = new Uri("BackupOptionView", UriKind.Relative);

            NavigationParameters parameters = ComplexParamObject;
            this.RegionManager.Regions["MainRegion"].RequestNavigate(uri, parameters);
        }

        /// <summary>
        /// Returns false with no job info. Online storage needs both a signed user and a
        /// subscription, and otherwise opens the upgrade view. Network drives must pass the source
        /// check and need the pro feature, and otherwise open the upgrade view. Internal and
        /// external disks only need the source check. Any other target, including OpticalDrive,
        /// passes.
        /// </summary>
        private bool GetIsCanForward()
        {
            bool isPass = true;
            BackupNaviInfo jobUtility = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (jobUtility == null)
            {
                return false;
            }

            switch (jobUtility.TempJob.JobTarget)
            {
                case JobTarget.BackItUpOnlineStorage:
                    if (DataManager.MyCloudInstance.User == null || DataManager.MyCloudInstance.Subscription == null)
                    {
                        isPass = false;
                        var settings = new BackItUp.Infrastructure.Models.UpgradeSettingInfo
                        {
                            EventName = "Upgrade%20via%20not%20enough%20storage%20popup",
                            Creator = BackItUp.Infrastructure.Models.UpgradeSettingInfo.JobCreator.Home,
                            ScheduleType = jobUtility.TempJob.JobScheduleOption.ScheduleType,
                            Target = jobUtility.TempJob.JobTarget
                        };

                        ViewController.Instance.GotoAccountUpgradeView(settings, true); 
                    }
                    else
                    {
                        isPass = true;
                    }

                    break;
                case JobTarget.NetworkDrive:
                    isPass = this.IsValidTargetPathCompareWithSources(jobUtility.TempJob.SourceList, jobUtility.TempJob.TargetPath);
                    if (isPass == false)
                    {
                        #region -- alert popup wrong target --
                        // A network target inside a source shows the dialog and returns at once,
                        // so the pro feature check and upgrade view are skipped.
                        ShowWrongTargetDialog(jobUtility);
                        #endregion

                        return isPass;
                    }

                    if (DataManager.MyCloudInstance.IsProFeatureEnable)
                    {
                        isPass = true;
                    }
                    else
                    {
                        isPass = false;

                        var settings = new BackItUp.Infrastructure.Models.UpgradeSettingInfo
                        {
                            EventName = "Upgrade%20via%20NAS",
                            Creator = BackItUp.Infrastructure.Models.UpgradeSettingInfo.JobCreator.Home,
                            ScheduleType = jobUtility.TempJob.JobScheduleOption.ScheduleType,
                            Target = jobUtility.TempJob.JobTarget
                        };

                        ViewController.Instance.GotoAccountUpgradeView(settings, true);
                    }
                    break;
                case JobTarget.INTERNALDISK:
                case JobTarget.ExternalDisk:
                    isPass = this.IsValidTargetPathCompareWithSources(jobUtility.TempJob.SourceList, jobUtility.TempJob.TargetPath);
                    if (isPass == false)
                    {
                        #region -- alert popup wrong target  --
                        ShowWrongTargetDialog(jobUtility);
                        #endregion
                    }
                    break;
            }
            return isPass;
        }

        /// <summary>
        /// Looks only at sources whose path PathHelper judges to be a directory, and fails when the
        /// target equals one of them or when PathHelper.IsSubDir returns true for the pair. An
        /// empty source list passes. Example: source C:\Docs with target C:\Docs fails on the first
        /// check.
        /// </summary>
        private bool IsValidTargetPathCompareWithSources(System.Collections.Generic.List<BackupSource> sources, string targetPath)
        {
            bool isPassed = true;
            foreach (var source in sources)
            {
                if (PathHelper.IsDirectoryPath(source.SourcePath))
                {
                    if (PathHelper.IsDirEqual(source.SourcePath, targetPath))
                    {
                        isPassed = false;
                        break;
                    }
                    if (PathHelper.IsSubDir(source.SourcePath, targetPath))
                    {
                        isPassed = false;
                        break;
                    }
                }
            }
            return isPassed;
        }

        /// <summary>
        /// Marks the target page as cached and writes the target path and type into the job; it
        /// runs on back, forward and on navigating away, so the same values may be written more
        /// than once.
        /// </summary>
        private void SaveData()
        {
            BackupNaviInfo jobUtility = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            jobUtility.IsCachedTargetPage = true;

            // A path under the cloud root is stored relative to it, without the prefix.
            String targetPath = TargetPath;
            // Replace removes every occurrence of the root, not only a leading one; with root
            // R:\Cloud\ and target R:\Cloud\Jobs the stored path is Jobs.
            String cloudDrivectoryPath = BIUCore.Cloud.CloudHelper.GetRootPath();
            if (TargetPath.Contains(cloudDrivectoryPath))
            {
                targetPath = TargetPath.Replace(cloudDrivectoryPath, "");
            }
            jobUtility.TempJob.TargetPath = targetPath;
            jobUtility.TempJob.JobTarget = this.JobTarget;
            // Only new jobs get a default BackupOption and the signed-in user's email; an existing
            // option is kept, with its email overwritten when a user is present.
            if (jobUtility.IsCreateNew)
            {
                //initial option if user havent changed it.
                if (jobUtility.TempJob.Option == null)
                {
                    jobUtility.TempJob.Option = new BackupOption();
                }

                //set options with user's email.
                if (DataManager.MyCloudInstance.IsSignedIn && DataManager.MyCloudInstance.User != null)
                {
                    jobUtility.TempJob.Option.OnlineUserEmail = DataManager.MyCloudInstance.User.Email;
                }
            }
        }

        /// <summary>
        /// Asks the user about a cloud upgrade and, only when the task dialog result equals true,
        /// opens the upgrade view with the BackupSizeOver condition.
        /// </summary>
        private void AskForCloudUpgrade(BackupNaviInfo naviInfo)
        {
            var stringRecommendUpgradeCloud = ResourceProvider.LoadString("IDS_RECOMMEND_CLOUD_UPGRADE");
            var stringUpgradeNow = ResourceProvider.LoadString("IDS_UPGRADE");
            var stringCancel = ResourceProvider.LoadString("IDS_CANCEL");

            var result = Theme.TaskDialogHelper.ShowTaskDialog(ResourceProvider.AppTitle,
                                                               stringRecommendUpgradeCloud,
                                                               stringUpgradeNow, stringCancel, null);

            if (result.Equals(true))
            {
                var settings = new BackItUp.Infrastructure.Models.UpgradeSettingInfo
                {
                    EventName = "Upgrade%20via%20not%20enough%20storage%20popup",
                    Creator = BackItUp.Infrastructure.Models.UpgradeSettingInfo.JobCreator.Home,
                    ScheduleType = naviInfo.TempJob.JobScheduleOption.ScheduleType,
                    Target = naviInfo.TempJob.JobTarget,
                    Condition = BackItUp.Infrastructure.Models.UpgradeSettingInfo.Conditions.BackupSizeOver
                };

                ViewController.Instance.GotoAccountUpgradeView(settings, true);
            }
        }

        /// <summary>
        /// Shows the wrong-target message with one OK button, titled with the job name.
        /// </summary>
        private void ShowWrongTargetDialog(BackupNaviInfo naviInfo)
        {
            var message = ResourceProvider.LoadString("IDS_TARGETASSUBFOLDER");
            var okStr = ResourceProvider.LoadString("IDS_OK_PASCAL");
            var result = Theme.TaskDialogHelper.ShowTaskDialog(naviInfo.TempJob.JobName, message, okStr, null, null);
        }
        #endregion

        #region INavigationAware Members
        /// <summary>
        /// Returning true lets Prism reuse this instance for any navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Saving here keeps the job up to date however the user leaves this step.
        /// </summary>
        public void OnNavigatedFrom(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            SaveData();
        }

        public void OnNavigatedTo(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            // These parameters hold the BackupNaviInfo that Loaded, SaveData, GetIsCanForward and
            // Icon read.
            this.ComplexParamObject = navigationContext.GetNavigationParameters();
            this.navigationJournal = navigationContext.NavigationService.Journal;
            // Back is enabled only when a journal exists and has an earlier entry; forward is
            // always enabled.
            this.CanGoBack = this.navigationJournal != null && this.navigationJournal.CanGoBack;
            this.CanGoForward = true;
        }

        #endregion

        #region INavigationExtension Members

        private bool canGoBack = false;
        public bool CanGoBack
        {
            get { return canGoBack; }
            set
            {
                canGoBack = value;
                RaisePropertyChanged("CanGoBack");
            }
        }

        private bool canGoForward = false;
        public bool CanGoForward
        {
            get { return canGoForward; }
            set
            {
                canGoForward = value;
                RaisePropertyChanged("CanGoForward");
            }
        }
        #endregion

        #region UMS Interface Implement

        /// <summary>
        /// Get/set ViewName.
        /// </summary>
        public string ViewName
        {
            get { return "BackupTargetEXView"; }
        }

        /// <summary>
        /// Get/Set ViewDescripton
        /// </summary>
        public string ViewDescripton
        {
            get { return ResourceProvider.LoadString("IDS_BACKUP_STEP2_DESC"); }
        }

        /// <summary>
        /// Returns null until navigation parameters hold a BackupNaviInfo; otherwise the icon is
        /// chosen from the job being built.
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                BackupNaviInfo jobUtility = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (jobUtility == null)
                {
                    return null;
                }

                return JobUtility.GetHeaderIconByBackupjob(jobUtility.TempJob);
            }
        }

        #endregion

        #region ICleanup
        /// <summary>
        /// Runs the cleanup once and suppresses the finalizer; the cleanup itself only sets the
        /// flag below.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        bool _alreadyDisposed;
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed)
            { return; }

            _alreadyDisposed = true;
        }

        /// <summary>
        /// The finalizer path only marks the object as done.
        /// </summary>
        ~BackupTargetViewModel()
        {
            Cleanup(false);
        }
        #endregion
    }
}
