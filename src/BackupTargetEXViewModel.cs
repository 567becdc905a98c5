/*
 * View model for the backup wizard step where the user picks where a backup is written.
 * OnNavigatedTo stores the navigation parameters, whose BackupNaviInfo entry carries the job being
 * built. On load the view model subscribes to BackupTargetSelectedEvent, decides which target
 * kinds are offered, and picks a default target. Choices from that event or the folder browser
 * update TargetPath and CurrentTarget. Back and forward both copy the choice into the shared
 * BackupNaviInfo through SaveData before navigating; forward also validates the target and checks
 * license limits. The constructor subscribes to CloudManager.CloudListChanged, and Cleanup removes
 * that handler.
 */
namespace BackItUp.Modules.Backup
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Diagnostics;

    using BackItUp.Common;
    using BackItUp.Infrastructure;
    using BackItUp.Infrastructure.CommonUtility;
    using BackItUp.Infrastructure.Events;
    using BackItUp.Infrastructure.Helper;
    using BackItUp.Infrastructure.Interface;
    using BackItUp.Infrastructure.Models;
    using BackItUp.Infrastructure.Navigation;
    using BackItUp.Infrastructure.EllemexAPIWrapper;
    using BackItUp.NLogger;
    using BackItUp.Theme;
    using BIUCore;
    using BIUCore.Cloud;
    using static BIUCore.DataManager;
    using BIUCore.Models;
    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Win32;
    using Ellemex.License;
    using Utilities.Common;

    /// <summary>
    /// NonShared means MEF builds a new instance for each import instead of sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BackupTargetEXViewModel : ViewModelBase, IViewInfo, IEllemexGuideTracking, INavigationAware, INavigationExtension, ICleanup
    {
        /// <summary>
        /// Full folder path for the backup. SetDefault treats an empty value as "no target chosen
        /// yet" and fills it; a non-empty value is kept.
        /// </summary>
        private string targetPath = string.Empty;
        /// <summary>
        /// Starts at InternalHarddisk, and ResetTarget returns it to this value.
        /// </summary>
        private JobTarget currentTarget = JobTarget.InternalHarddisk;
        private IRegionNavigationJournal navigationJournal;

        /// <summary>
        /// False until SetDefault first finishes a drive scan. Once it is true, later loads restore
        /// the saved target instead of scanning again. It is cleared when the selected cloud
        /// account is removed, which forces a fresh scan.
        /// </summary>
        private bool isSetDefault = false;

        /// <summary>
        /// Set only when an online account is picked or restored. SaveData reads it whenever the
        /// job target is OnlineStorage, so it must be non-null in that case.
        /// </summary>
        private BackupTargetOnlineDeviceInfo currentOnlineStorageInfo;

        /// <summary>
        /// Left at default(Visibility), which is Visible, until a target selection collapses it for
        /// optical or online targets.
        /// </summary>
        private Visibility browserVisibility;

        /// <summary>
        /// Filled in OnNavigatedTo: canGoBack comes from the region journal, while canGoForward is
        /// always set to true there.
        /// </summary>
        private bool canGoBack;
        private bool canGoForward;
       
        /// <summary>
        /// Makes Cleanup run its body at most once, whether it is reached through the public
        /// Cleanup or the finalizer.
        /// </summary>
        private bool _alreadyDisposed;

        /// <summary>
        /// Both start collapsed; SetTargetsVisibility opens at most one of them, depending on the
        /// job kind and the license.
        /// </summary>
        private Visibility opticalTargetVisibility = Visibility.Collapsed;
        private Visibility onlineTargetVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets RegionManager
        /// </summary>
        [Import]
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// No validation here; the path is checked against the sources only in GetIsCanForward when
        /// moving forward.
        /// </summary>
        public string TargetPath
        {
            get
            {
                return this.targetPath;
            }

            set
            {
                this.targetPath = value;
                this.RaisePropertyChanged("TargetPath");
            }
        }

        /// <summary>
        /// Every assignment also sends guide tracking for this view model, including those made by
        /// ResetTarget and SetDefault, so ExtraMessage reports the new target.
        /// </summary>
        public JobTarget CurrentTarget
        {
            get
            {
                return this.currentTarget;
            }

            set
            {
                this.currentTarget = value;
                this.RaisePropertyChanged("CurrentTarget");

                EllemexGuideHelper.SendEllemexGuideTracking(this);
            }
        }

        public BackupTargetOnlineDeviceInfo CurrentOnlineStorageInfo
        {
            get
            {
                return this.currentOnlineStorageInfo;
            }

            set
            {
                this.currentOnlineStorageInfo = value;
                this.RaisePropertyChanged("CurrentOnlineStorageInfo");
            }
        }

        /// <summary>
        /// Controls whether the folder browse control is shown; OnBackupTargetSelected is the only
        /// place that changes it.
        /// </summary>
        public Visibility BrowserVisibility
        {
            get
            {
                return this.browserVisibility;
            }

            set
            {
                this.browserVisibility = value;
                this.RaisePropertyChanged("BrowserVisibility");
            }
        }

        public Visibility OpticalTargetVisibility
        {
            get
            {
                return this.opticalTargetVisibility;
            }

            set
            {
                this.opticalTargetVisibility = value;
                this.RaisePropertyChanged("OpticalTargetVisibility");
            }
        }

        public Visibility OnlineTargetVisibility
        {
            get
            {
                return this.onlineTargetVisibility;
            }

            set
            {
                this.onlineTargetVisibility = value;
                this.RaisePropertyChanged("OnlineTargetVisibility");
            }
        }

        /// <summary>
        /// Assigned once by the constructor and used to publish the current view and to subscribe
        /// to target selections.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        public ICommand LoadedCommand { get; private set; }
        public ICommand UnloadedCommand { get; private set; }
        public ICommand BrowserCommand { get; private set; }
        public ICommand GoBackCommand { get; private set; }
        public ICommand GoForwardCommand { get; private set; }

        /// <summary>
        /// Rejects a null aggregator before anything else runs. The CloudListChanged subscription
        /// makes the CloudManager singleton hold a delegate to this instance until Cleanup removes
        /// it.
        /// </summary>
        [ImportingConstructor]
        public BackupTargetEXViewModel(IEventAggregator eventAggregator)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            this.EventAggregator = eventAggregator;

            this.InitCommands();

            CloudManager.Instance.CloudListChanged += Instance_CloudListChanged;
        }

        /// <summary>
        /// Back and forward take an object parameter and share the CanExcute predicate; load,
        /// unload and browse take no parameter.
        /// </summary>
        private void InitCommands()
        {
            this.LoadedCommand = new DelegateCommand(OnLoaded);
            this.UnloadedCommand = new DelegateCommand(this.OnUnloaded);
            this.BrowserCommand = new DelegateCommand(this.OnBrowser);
            this.GoBackCommand = new DelegateCommand<object>(OnGoBack, CanExcute);
            this.GoForwardCommand = new DelegateCommand<object>(OnGoForward, CanExcute);
        }

        /// <summary>
        /// Passes false, so only the disposed flag is set and the cloud event handler is left
        /// untouched.
        /// </summary>
        ~BackupTargetEXViewModel()
        {
            this.Cleanup(false);
        }

        /// <summary>
        /// SetTargetsVisibility must run before SetDefault, because IsSavedTargetAvailable reads
        /// OpticalTargetVisibility to decide whether a saved optical target can be restored.
        /// </summary>
        private void OnLoaded()
        {
            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);
            this.EventAggregator.GetEvent<BackupTargetSelectedEvent>().Subscribe(OnBackupTargetSelected, ThreadOption.UIThread);
            SetTargetsVisibility();
            SetDefault();
        }

        /// <summary>
        /// Pairs with the subscription in OnLoaded, so target selections are handled only while the
        /// view is loaded and one load does not add a second handler.
        /// </summary>
        private void OnUnloaded()
        {
            this.EventAggregator.GetEvent<BackupTargetSelectedEvent>().Unsubscribe(OnBackupTargetSelected);
        }

        /// <summary>
        /// Acts only when the account currently selected as the online target is removed. The
        /// event's provider and email must both match. The email check uses string.Compare, which
        /// is culture-sensitive and case-sensitive.
        /// </summary>
        private void Instance_CloudListChanged(object sender, CloudManagerListChangedEventArgs e)
        {
            if (CurrentTarget != JobTarget.OnlineStorage)
            {
                return;
            }

            if (CurrentOnlineStorageInfo == null || CurrentOnlineStorageInfo.CloudEntity == null)
            {
                return;
            }

            if (e.Provider != CurrentOnlineStorageInfo.CloudEntity.CloudProvider)
            {
                return;
            }

            if (string.Compare(e.Email, CurrentOnlineStorageInfo.CloudEntity.GetEmail()) != 0)
            {
                return;
            }

            switch (e.Type)
            {
                case CloudManagerListChangedEventArgs.ListChangedType.Removed:
                    // Clearing the flag and emptying TargetPath makes SetDefault skip the removed
                    // account and pick the largest drive of the first available type instead.
                    this.isSetDefault = false;
                    ResetTarget();
                    SetDefault();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves first, so the chosen target is cached in the navigation info when the user
        /// returns. Without navigation info it goes to the home view instead of the sources step.
        /// </summary>
        private void OnGoBack(object parameter)
        {
            this.SaveData();

            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;

            if (naviInfo == null)
            {
                LogHelper.UILogger.Debug("BackupNaviInfo is NULL, go to home page");
                ViewController.Instance.GotoHomeView(null);
                return;
            }

            ViewController.Instance.AddView("MainRegion", "BackupSourcesView", typeof(BackupSourcesView));
            this.RegionManager.Regions["MainRegion"].RequestNavigate(new Uri("BackupSourcesView", UriKind.Relative), this.ComplexParamObject);
        }

        /// <summary>
        /// The order matters. SaveData writes TargetPath and JobTarget into TempJob, and
        /// GetIsCanForward then validates those saved values. The license check and the analytics
        /// event only happen after validation passes.
        /// </summary>
        private void OnGoForward(object parameter)
        {
            if (this.navigationJournal == null)
            {
                LogHelper.UILogger.Debug("navigationJournal is NULL");
                return;
            }

            this.SaveData();

            if (false == this.GetIsCanForward())
            {
                return;
            }

            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;

            if (naviInfo == null)
            {
                return;
            }

            // Backing up to an optical disc needs the Backup2Disc license limitation to activate.
            // The flag lets it show a modal message, and a false result stops navigation.
            if (naviInfo.TempJob.JobTarget == JobTarget.OpticalDisk)
            {
                bool result = EllemexLicenseManager.Instance.SimpleActivateLicenseLimitation(LicenseLimitationId.Backup2Disc, GetLimitation_Flag.GetLimitation_Flag_ShowModelMessage);
                LogHelper.UILogger.DebugFormat("Activation result: {0}", result.ToString());
                if (!result)
                {
                    return;
                }
            }

            // The names are URL-encoded (%20 for spaces). Internal disks and any target not listed
            // in the switch keep this default name.
            string statisticsName = "Target%20selection%20screen%20internal%20HDD";
            switch (naviInfo.TempJob.JobTarget)
            {
                case JobTarget.OpticalDisk:
                    statisticsName = "Target%20selection%20screen%20ODD";
                    break;

                case JobTarget.NAS:
                    statisticsName = "Target%20selection%20screen%20NAS";
                    break;

                case JobTarget.ExternalHarddisk:
                    statisticsName = "Target%20selection%20screen%20external%20HDD";
                    break;
                case JobTarget.OnlineStorage:
                    statisticsName = "Target%20selection%20screen%20Online%20Storage";
                    break;
            }

            AnalyticsHelper.TrackEvent("FileBackupJob", statisticsName);

            ViewController.Instance.AddView("MainRegion", "BackupOptionView", typeof(BackupOptionView));
            this.RegionManager.Regions["MainRegion"].RequestNavigate(new Uri("BackupOptionView", UriKind.Relative), this.ComplexParamObject);
        }

        /// <summary>
        /// The current path, trimmed of spaces and passed through TrimTargetPath, becomes the
        /// dialog's starting folder. For online storage no dialog opens, so nothing changes. A path
        /// on an optical disc is ignored. Otherwise the target kind is derived from the chosen
        /// drive. Exceptions are logged and not rethrown.
        /// </summary>
        private void OnBrowser()
        {
            try
            {
                string currentFullPath = this.TargetPath.Trim(' ');
                currentFullPath = Utility.TrimTargetPath(currentFullPath);

                string title = ResourceProvider.LoadString("IDS_EMPTY_FILENAME_MSG");
                string targetPath = string.Empty;

                if (this.CurrentTarget != JobTarget.OnlineStorage)
                {
                    targetPath = PathHelper.BrowseFolder(title, currentFullPath);
                }

                if (!string.IsNullOrWhiteSpace(targetPath) && Utility.IsOpticalDisc(targetPath) == false)
                {
                    CurrentTarget = InfrastructureUtility.GetTypeForDrive(targetPath);
                    TargetPath = targetPath;
                }
            }
            catch (COMException comException)
            {
                LogHelper.UILogger.Error("OnBrowser COMException", comException);
            }
            catch (Exception exception)
            {
                LogHelper.UILogger.Error("OnBrowser Exception", exception);
            }
        }

        /// <summary>
        /// Copy-backup jobs may offer online storage but never optical discs. Other jobs may offer
        /// optical discs but never online storage. Each option also depends on a license check.
        /// </summary>
        private void SetTargetsVisibility()
        {
            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;

            if (naviInfo == null)
            {
                return;
            }

            if (naviInfo.TempJob.ExtendJobTarget.IsCopyBackup)
            {
                this.OpticalTargetVisibility = Visibility.Collapsed;
                this.OnlineTargetVisibility = EllemexLicenseManager.Instance.IsVisibilityForOnlineStorageFeature() ? Visibility.Visible : Visibility.Collapsed;
                return;
            }

            this.OnlineTargetVisibility = Visibility.Collapsed;
            this.OpticalTargetVisibility = EllemexLicenseManager.Instance.IsVisibilityForODDUI() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reduces a device root to its drive root. For example, RootDirectory "E:\Discs" gives
        /// "E:", nothing is trimmed, and the result is "E:\". A root shorter than two characters is
        /// returned unchanged. A null or disabled device gives an empty string, and so does any
        /// exception thrown while composing.
        /// </summary>
        private string ComposeTargetPathForOpticalDisk(BackupTargetDeviceInfo backupTargetDeviceInfo)
        {
            string path = string.Empty;

            if (backupTargetDeviceInfo == null)
            {
                return path;
            }

            if (!backupTargetDeviceInfo.IsEnabled)
            {
                return path;
            }

            try
            {
                string roots = string.Empty;

                if (backupTargetDeviceInfo.RootDirectory.Length >= 2)
                {
                    roots = backupTargetDeviceInfo.RootDirectory.Substring(0, 2);
                    roots = roots.TrimEnd('/', '\\');
                    roots += "\\";
                }

                path = string.IsNullOrEmpty(roots) ? backupTargetDeviceInfo.RootDirectory : roots;
            }
            catch (Exception exception)
            {
                path = string.Empty;
                LogHelper.UILogger.Debug("ComposeTargetPathForOpticalDisk Exception", exception);
            }

            return path;
        }

        /// <summary>
        /// An online selection without device info opens the online storage selection view and
        /// returns early, before CurrentTarget changes. Every other path ends by setting
        /// CurrentTarget, which also triggers guide tracking.
        /// </summary>
        private void OnBackupTargetSelected(BackupTargetSelectedEventArgs obj)
        {
            JobTarget target = obj.JobTarget;
            switch (target)
            {
                case JobTarget.OnlineStorage:
                    if (obj.BackupTargetDeviceInfo == null)
                    {
                        ViewController.Instance.GotoBackupOnlineStorageSelectionViewViaParameters(this.ComplexParamObject);
                        return;
                    }

                    this.BrowserVisibility = Visibility.Collapsed;
                    // The as cast yields null if the device info is some other type; TargetPath is
                    // left as it was for online targets.
                    this.CurrentOnlineStorageInfo = obj.BackupTargetDeviceInfo as BackupTargetOnlineDeviceInfo;

                    break;

                case JobTarget.OpticalDisk:
                    // Optical targets take the drive root only, with no subfolder appended.
                    this.TargetPath = this.ComposeTargetPathForOpticalDisk(obj.BackupTargetDeviceInfo);
                    this.BrowserVisibility = Visibility.Collapsed;
                    break;

                default:
                    this.BrowserVisibility = Visibility.Visible;
                    // For disk and network targets the path becomes "<root>\Ellemex BackItUp".
                    // With no root, the previous TargetPath is kept.
                    string dir = (obj.BackupTargetDeviceInfo != null) ? obj.BackupTargetDeviceInfo.RootDirectory : string.Empty;
                    if (!string.IsNullOrEmpty(dir))
                    {
                        this.TargetPath = Path.Combine(dir, "Ellemex BackItUp");
                    }
                    break;
            }

            this.CurrentTarget = obj.JobTarget;
        }

        /// <summary>
        /// Writes the page's state into the shared TempJob that later wizard steps read.
        /// </summary>
        private void SaveData()
        {
            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            // Without navigation info there is nothing to save; OnGoBack then goes home.
            if (naviInfo == null)
            {
                return;
            }

            // Marks the target page as visited, so its values are treated as the user's choice.
            naviInfo.IsCachedTargetPage = true;
            string targetPath = this.TargetPath;
            var rootPath = CloudHelper.GetRootPath();
            // Replace removes every occurrence of the cloud root path, not only a leading one.
            if (TargetPath.Contains(rootPath))
            {
                targetPath = TargetPath.Replace(rootPath, string.Empty);
            }
            naviInfo.TempJob.TargetPath = targetPath;
            naviInfo.TempJob.JobTarget = this.CurrentTarget;

            // An Option is created only for new jobs. The online branch below dereferences both
            // Option and CurrentOnlineStorageInfo, so both must already exist for an online
            // target.
            if (naviInfo.IsCreateNew && (naviInfo.TempJob.Option == null))
            {
                naviInfo.TempJob.Option = new BackupOption();
            }

            if (JobTarget.OnlineStorage == naviInfo.TempJob.JobTarget)
            {
                naviInfo.TempJob.Option.OnlineUserEmail = this.CurrentOnlineStorageInfo.Text;
                naviInfo.TempJob.ExtendJobTarget.OnlineTarget = this.CurrentOnlineStorageInfo.OnlineTarget;
            }
        }

        /// <summary>
        /// Returns to the initial state: internal disk with an empty path, which SetDefault reads
        /// as "nothing chosen".
        /// </summary>
        private void ResetTarget()
        {
            this.CurrentTarget = JobTarget.InternalHarddisk;
            this.TargetPath = string.Empty;
        }

        /// <summary>
        /// Fills in a target. If an earlier run finished, the saved target is restored when
        /// available. Otherwise fixed drives are ranked by free space, and the first type that has
        /// a drive wins: internal disk, then external disk, then NAS. For example, internal C: with
        /// 20 GB free and D: with 100 GB free gives "D:\Ellemex BackItUp".
        /// </summary>
        private void SetDefault()
        {
            var watch = new Stopwatch();
            watch.Start();

            if (this.isSetDefault)
            {
                if (IsSavedTargetAvailable())
                {
                    SetSavedTarget();
                    return;
                }
                else
                {
                    // After the reset TargetPath is empty, so the scan below always picks a fresh
                    // drive.
                    ResetTarget();
                }
            }

            var driveDictionary = new Dictionary<DriveInfo, JobTarget>();
            try
            {
                // CD-ROM drives are excluded. A drive whose free space cannot be read sorts as 0
                // bytes rather than aborting the scan.
                DriveInfo[] drives = DriveInfo.GetDrives().Where(drive => drive.DriveType != DriveType.CDRom)
                                             .OrderByDescending(drive =>
                                             {
                                                 long space = 0;
                                                 try
                                                 {
                                                     space = drive.AvailableFreeSpace;
                                                 }
                                                 catch
                                                 { }
            
                                                 return space;
                                             })
                                             .ToArray();

                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady)
                    {
                        // Only ready drives whose type maps to something other than NotSet are
                        // kept, in descending free-space order.
                        JobTarget type = InfrastructureUtility.GetJobTargetFromDriveInfo(drive);
                        if (type != JobTarget.NotSet)
                        {
                            driveDictionary.Add(drive, type);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Debug(ex);
                // Returning here leaves isSetDefault false, so the next load scans again.
                return;
            }

            // ElapsedMilliseconds / 1000 is integer division, so the log shows whole seconds; for
            // example, 1999 ms logs as 1.
            LogHelper.UILogger.DebugFormat("Using phase1 Elapsed output runTime:{0}", (watch.ElapsedMilliseconds / 1000).ToString());

            var targetPath = string.Empty;
            if (string.IsNullOrEmpty(TargetPath))
            {
                targetPath = GetMaxFreePartitionByTypeEX(driveDictionary, JobTarget.InternalHarddisk);
                if (!string.IsNullOrEmpty(targetPath))
                {
                    CurrentTarget = JobTarget.InternalHarddisk;
                    // Drive.Name ends with a separator (for example "D:\"), so plain concatenation
                    // gives "D:\Ellemex BackItUp".
                    TargetPath = targetPath + "Ellemex BackItUp";
                }
            }

            if (string.IsNullOrEmpty(TargetPath))
            {
                targetPath = GetMaxFreePartitionByTypeEX(driveDictionary, JobTarget.ExternalHarddisk);
                if (!string.IsNullOrEmpty(targetPath))
                {
                    CurrentTarget = JobTarget.ExternalHarddisk;
                    TargetPath = targetPath + "Ellemex BackItUp";
                }
            }

            if (string.IsNullOrEmpty(TargetPath))
            {
                targetPath = GetMaxFreePartitionByTypeEX(driveDictionary, JobTarget.NAS);
                if (!string.IsNullOrEmpty(targetPath))
                {
                    CurrentTarget = JobTarget.NAS;
                    TargetPath = targetPath + "Ellemex BackItUp";
                }
            }

            watch.Stop();
            LogHelper.UILogger.DebugFormat("Using phase2 Elapsed output runTime:{0}", (watch.ElapsedMilliseconds / 1000).ToString());
            // Set even when no drive matched, in which case TargetPath stays empty.
            this.isSetDefault = true;
        }

        /// <summary>
        /// Only a saved optical target whose option is now hidden counts as unavailable; any other
        /// target passes.
        /// </summary>
        private bool IsSavedTargetAvailable()
        {
            if (CurrentTarget == JobTarget.OpticalDisk && this.OpticalTargetVisibility != Visibility.Visible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only online storage is looked up again, by provider and stored email. For any other
        /// target the fields this instance already holds are kept as they are.
        /// </summary>
        private void SetSavedTarget()
        {
            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;

            if (naviInfo == null)
            {
                return;
            }

            if ((null == naviInfo.TempJob)
                || (null == naviInfo.TempJob.Option)
                || (null == naviInfo.TempJob.ExtendJobTarget))
            {
                return;
            }

            if (naviInfo.TempJob.JobTarget == JobTarget.OnlineStorage)
            {
                string email = naviInfo.TempJob.Option.OnlineUserEmail;
                if (!string.IsNullOrEmpty(email))
                {
                    var onlineStorage = CloudManager.Instance.FindCloudByEmail(naviInfo.TempJob.ExtendJobTarget.OnlineTarget, email);
                    if (onlineStorage != null)
                    {
                        var info = BackupTargetOnlineDeviceInfo.Create(onlineStorage);
                        if (info != null)
                        {
                            CurrentOnlineStorageInfo = info;
                            CurrentTarget = naviInfo.TempJob.JobTarget;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first entry of the requested type in the dictionary's enumeration order;
        /// SetDefault added drives in descending free-space order. When nothing matches, the
        /// default pair has a null Key and an empty string is returned.
        /// </summary>
        private string GetMaxFreePartitionByTypeEX(IDictionary<DriveInfo, JobTarget> driveDictionary, JobTarget type)
        {
            try
            {
                var driveInfo = driveDictionary.Where(drive => drive.Value == type).FirstOrDefault();
                if (driveInfo.Key != null)
                {
                    return driveInfo.Key.Name;
                }
            }
            catch (Exception exception)
            {
                LogHelper.UILogger.Debug(exception);
            }
            return string.Empty;
        }

        /// <summary>
        /// Filters ready drives of the requested type and orders them by free space itself. Any
        /// exception, such as one from reading free space, is logged and yields an empty string.
        /// </summary>
        private string GetMaxFreePartitionByType(DriveInfo[] allDrives, JobTarget type)
        {
            try
            {
                var drive = allDrives.Where(o => o.IsReady && InfrastructureUtility.GetTypeForDrive(o.Name) == type).OrderByDescending(o => o.AvailableFreeSpace).FirstOrDefault();
                if (drive != null)
                {
                    return drive.Name;
                }
            }
            catch (Exception exception)
            {
                LogHelper.UILogger.Debug(exception);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the TempJob values SaveData just wrote. NAS needs a valid path and the pro
        /// feature; without the pro feature it opens the upgrade view and returns false. Internal
        /// and external disks need only a valid path. Online storage, optical discs and other
        /// targets pass unchecked.
        /// </summary>
        private bool GetIsCanForward()
        {
            bool isCanForward = true;

            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo == null)
            {
                return false;
            }

            switch (naviInfo.TempJob.JobTarget)
            {
                case JobTarget.NAS:
                    isCanForward = this.IsValidTargetPathCompareWithSources(naviInfo.TempJob.SourceList, naviInfo.TempJob.TargetPath);
                    if (false == isCanForward)
                    {
                        this.ShowWrongTargetDialog(naviInfo);
                        return isCanForward;
                    }

                    // A NAS target with a valid path still needs the pro feature before the wizard
                    // can continue.
                    if (MyCloudInstance.IsProFeatureEnable)
                    {
                        isCanForward = true;
                    }
                    else
                    {
                        isCanForward = false;
                        UpgradeSettingInfo upgradeSettingInfo = new UpgradeSettingInfo
                        {
                            EventName = "Upgrade%20via%20NAS",
                            Creator = UpgradeSettingInfo.JobCreator.TargetSelection,
                            ScheduleType = naviInfo.TempJob.JobScheduleOption.ScheduleType,
                            Target = naviInfo.TempJob.JobTarget
                        };
                        ViewController.Instance.GotoAccountUpgradeView(upgradeSettingInfo, true);
                    }

                    break;

                case JobTarget.InternalHarddisk:
                case JobTarget.ExternalHarddisk:
                    isCanForward = this.IsValidTargetPathCompareWithSources(naviInfo.TempJob.SourceList, naviInfo.TempJob.TargetPath);
                    if (false == isCanForward)
                    {
                        this.ShowWrongTargetDialog(naviInfo);
                    }

                    break;

                case JobTarget.OnlineStorage:
                    break;
            }

            return isCanForward;
        }

        /// <summary>
        /// A path is invalid if it equals a directory source or if PathHelper.IsSubDir reports a
        /// sub-directory relation with one. File sources are skipped. An empty source list is
        /// always valid.
        /// </summary>
        private bool IsValidTargetPathCompareWithSources(List<BackupSource> sources, string targetPath)
        {
            bool isValid = true;
            foreach (var source in sources)
            {
                if (PathHelper.IsDirectoryPath(source.SourcePath))
                {
                    if (PathHelper.IsDirEqual(source.SourcePath, targetPath))
                    {
                        isValid = false;
                        break;
                    }

                    if (PathHelper.IsSubDir(source.SourcePath, targetPath))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Shows the "target as subfolder" message with the job name as its title and a single OK
        /// button.
        /// </summary>
        private void ShowWrongTargetDialog(BackupNaviInfo naviInfo)
        {
            string content = ResourceProvider.LoadString("IDS_TARGETASSUBFOLDER");
            string okButton = ResourceProvider.LoadString("IDS_OK_PASCAL");
            TaskDialogHelper.ShowTaskDialog(naviInfo.TempJob.JobName, content, okButton, null, null);
        }

        public bool CanGoBack
        {
            get
            {
                return this.canGoBack;
            }

            set
            {
                this.canGoBack = value;
                this.RaisePropertyChanged("CanGoBack");
            }
        }

        public bool CanGoForward
        {
            get
            {
                return this.canGoForward;
            }

            set
            {
                this.canGoForward = value;
                this.RaisePropertyChanged("CanGoForward");
            }
        }

        /// <summary>
        /// Returns null until navigation info is present; otherwise the icon is chosen from the job
        /// being built.
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                var naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return null;
                }

                return JobUtility.GetHeaderIconByBackupjob(naviInfo.TempJob);
            }
        }

        public string ViewDescripton
        {
            get
            {
                return ResourceProvider.LoadString("IDS_BACKUP_STEP2_DESC");
            }
        }

        public string ViewName
        {
            get
            {
                return "BackupTargetEXView";
            }
        }

        /// <summary>
        /// Fixed context values reported through the guide-tracking interface. Of these values,
        /// only ExtraMessage changes with the current state.
        /// </summary>
        public int ContextOperationLevelOne
        {
            get
            {
                return 2;
            }
        }

        public int ContextOperationLevelTwo
        {
            get
            {
                return 6;
            }
        }

        public int ContextOperationLevelThree
        {
            get
            {
                return 3;
            }
        }

        public int ContextOperationLevelFour
        {
            get
            {
                return 0;
            }
        }

        public int ContextScreen
        {
            get
            {
                return 5;
            }
        }

        public int ContextError
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The name of the current target enum value, for example "NAS".
        /// </summary>
        public string ExtraMessage
        {
            get
            {
                return CurrentTarget.ToString();
            }
        }

        public string ErrorMessage
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance when the view is navigated to again. That
        /// is why isSetDefault and the chosen target carry over between visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Replaces the navigation parameters on every visit; every BackupNaviInfo lookup in this
        /// class reads from them. Forward is always enabled here, and GetIsCanForward decides
        /// whether the step may be left.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.ComplexParamObject = navigationContext.GetNavigationParameters();
            this.navigationJournal = navigationContext.NavigationService.Journal;
            this.CanGoBack = (null != this.navigationJournal) && this.navigationJournal.CanGoBack;

            this.CanGoForward = true;
        }

        /// <summary>
        /// Removes the cloud list handler. It then suppresses finalization, since the finalizer
        /// would only set the disposed flag.
        /// </summary>
        public void Cleanup()
        {
            this.Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The true path unsubscribes from CloudListChanged; both paths set the flag, so a later
        /// call does nothing.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            if (isCleanup)
            {
                CloudManager.Instance.CloudListChanged -= Instance_CloudListChanged;
            }

            _alreadyDisposed = true;
        }
    }
}
