/*
 * Drives the wizard step where the user picks the cloud account that a backup job will write to.
 * On load it rebuilds the storage list (Ellemex outside the freemium build, then Google Drive and
 * OneDrive) and pre-checks the storage the job already targets. It then makes that storage
 * CurrentStorage, whose setter uses UINotification to tell the view either to open a login page or
 * that the network is down. Clicking a storage makes it the only checked one and opens a modal
 * sign-in window if it is not signed in, while right-clicking a signed-in storage signs it out and
 * deletes the online jobs of that type. SaveData writes the chosen account into the BackupNaviInfo
 * held in the navigation parameters before the view moves back or forward, and those parameters
 * and the journal come from OnNavigatedTo.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Services;
using BackItUp.Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using System.Windows.Input;
using Utilities.Common;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using BackItUp.Modules.Backup;
using NLogger;
using Utilities;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using BackItUp.OnlineService.Util;
using System.Xml.Serialization;
using static BIUCore.DataManager;
using BIUCore.Common;
using System.Security.Cryptography;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using BackItUp.Modules.Backup.Controls;
using System.Linq;
using System.Windows.Threading;
using BackItUp.Modules.Backup.Model;
using BackItUp.Modules.Backup.Event;
using BIUCore.Util;
using BIUCore.Models;
using BackItUp.Theme;
using BIUCore.DataModel;
using BIUCore.Cloud;

using BIUCore.Error;
using BackItUp.Infrastructure.CommonUtility;
using System.Diagnostics;
using BackItUp.Infrastructure.Navigation;


namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// MEF creates a separate instance for each import under this policy, so the storage list and
    /// selection are not shared between views.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OnlineStorageSelectionViewModel : ViewModelBase, IViewInfo, IEllemexGuideTracking, INavigationAware, ICleanup, INavigationExtension
    {
        /// <summary>
        /// Captured in OnNavigatedTo; while it is null, OnGoBack logs the fact and falls back to
        /// the home view.
        /// </summary>
        private IRegionNavigationJournal navigationJournal;
        /// <summary>
        /// When not null, it receives the type of each newly selected storage in the CurrentStorage
        /// setter.
        /// </summary>
        private OnlineStorageHttpServer httpServer;
        /// <summary>
        /// True while the modal sign-in window opened by OnCheckCategory is showing.
        /// </summary>
        private bool isInAuthorizing = false;
        private ObservableCollection<OnlineStorage> onlineStorage = new ObservableCollection<OnlineStorage>();
        private OnlineStorage currentStorage;
        /// <summary>
        /// Set by Cleanup(bool) so that later calls, including the one from the finalizer, return
        /// at once.
        /// </summary>
        private bool _alreadyDisposed = false;

        /// <summary>
        /// Filled by MEF property injection, not through the constructor.
        /// </summary>
        [Import]
        public IRegionManager RegionManager { get; set; }
        /// <summary>
        /// Assigned in the constructor and used in Loaded to announce this view as the current one.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        public bool IsInAuthorizing
        {
            get
            {
                return isInAuthorizing;
            }
            set
            {
                isInAuthorizing = value;

                // Back navigation is disabled while signing in and re-enabled whenever the flag
                // returns to false, including the reset done in Storage_PropertyChanged.
                CanGoBack = !isInAuthorizing;

                RaisePropertyChanged("IsInAuthorizing");
            }
        }

        /// <summary>
        /// Raised only from the CurrentStorage setter; the view listens to it to start login
        /// navigation or report lost connectivity.
        /// </summary>
        public event OnlineStorgeUINotificationEventHandler UINotification;

        public ObservableCollection<OnlineStorage> OnlineStorages
        {
            get
            {
                return onlineStorage;
            }
            set
            {
                onlineStorage = value;
                RaisePropertyChanged("OnlineStorages");
            }
        }

        public OnlineStorage CurrentStorage
        {
            get
            {
                return currentStorage;
            }
            set
            {
                // The field is stored and notified before anything that can throw, so a swallowed
                // exception still leaves the new selection in place.
                try
                {
                    currentStorage = value;
                    RaisePropertyChanged("CurrentStorage");

                    if (httpServer != null && currentStorage != null)
                    {
                        httpServer.StorageType = currentStorage.Type;
                    }

                    bool isNetworkConnected = Utilities.Common.Utility.IsConnectedToInternet();
                    // When online, only a selected storage that is not signed in raises
                    // StartToNavigate with its LoginUri. A null or signed-in storage raises
                    // nothing. When offline, NetworkDisconnected is raised even for a null value,
                    // for example when CancelLogIn clears the selection.
                    if (isNetworkConnected)
                    {
                        if (UINotification != null && currentStorage != null && !currentStorage.IsLogedIn)
                        {
                            UINotification(this, new OnlineStorgeUINotificationEventArgs()
                            {
                                Status = OnlineStorgeUINotificationEventArgs.UIStatus.StartToNavigate,
                                NavigationUri = currentStorage.LoginUri
                            });
                        }
                    }
                    else
                    {
                        if (UINotification != null)
                        {
                            UINotification(this, new OnlineStorgeUINotificationEventArgs()
                            {
                                Status = OnlineStorgeUINotificationEventArgs.UIStatus.NetworkDisconnected
                            });
                        }
                    }
                    // This only notifies the binding; CanGoForward keeps its old value until a
                    // caller runs RefreshGoForwardStatus, as Loaded and OnCheckCategory do right
                    // after.
                    RaisePropertyChanged("CanGoForward");
                }
                catch (Exception e)
                {
                    NLogger.LogHelper.UILogger.Debug("Set property CurrentStorage exception: ", e);
                }
            }
        }

        public ICommand CheckCategoryCommand { get; private set; }

        public ICommand GoBackCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        public ICommand StorageRightClickCommand { get; private set; }

        #region Implement of IViewInfo

        public string ViewName { get { return "OnlineStorageSelectionView"; } }

        public string ViewDescripton
        {
            get { return ResourceProvider.LoadString("IDS_ONLINESTORAGE_ADDACCOUNT"); }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get { return ResourceProvider.LoadImageSource("IMG_BACKUP_STEPONLINE"); }
        }

        public int ContextOperationLevelOne { get { return 2; } }

        public int ContextOperationLevelTwo { get { return 0; } }

        public int ContextOperationLevelThree { get { return 0; } }

        public int ContextOperationLevelFour { get { return 0; } }

        public int ContextScreen { get { return 9; } }

        public int ContextError { get { return 0; } }

        public string ExtraMessage
        {
            get { return string.Empty; }
        }

        public string ErrorMessage
        {
            get { return string.Empty; }
        }
        
        #endregion




        /// <summary>
        /// Rejects a null aggregator up front. All four commands share the same CanExcute
        /// predicate.
        /// </summary>
        [ImportingConstructor]
        public OnlineStorageSelectionViewModel(IEventAggregator eventAggregator)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            EventAggregator = eventAggregator;
            CheckCategoryCommand = new DelegateCommand<OnlineStorage>(OnCheckCategory, CanExcute);
            GoBackCommand = new DelegateCommand<object>(OnGoBack, CanExcute);
            GoForwardCommand = new DelegateCommand<object>(OnGoForward, CanExcute);
            StorageRightClickCommand = new DelegateCommand<OnlineStorage>(OnRightClick, CanExcute);

        }

        /// <summary>
        /// The order matters: the list must be rebuilt before the checked item is looked up.
        /// Because ComposeUsageStorages checks at most one entry, the lookup yields the job's
        /// current target or null.
        /// </summary>
        public override void Loaded(object sender, RoutedEventArgs e)
        {
            base.Loaded(sender, e);

            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);

            ComposeUsageStorages();

            OnlineStorage storage = OnlineStorages.FirstOrDefault(i => i.IsChecked == true);
            CurrentStorage = storage;

            RefreshGoForwardStatus();
        }

        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
        }

        /// <summary>
        /// Reads the BackupNaviInfo that OnNavigatedTo stored in ComplexParamObject. Without one,
        /// checkedTarget stays None and nothing is pre-checked. The list is cleared first so
        /// repeated loads do not duplicate entries.
        /// </summary>
        private void ComposeUsageStorages()
        {
            BackupNaviInfo navigatedParam = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            OnlineTarget checkedTarget = OnlineTarget.None;
            if (navigatedParam != null)
            {
                checkedTarget = navigatedParam.TempJob.ExtendJobTarget.OnlineTarget;
            }

            OnlineStorages.Clear();
            
            // Ellemex is offered only in the full version. It is not subscribed to PropertyChanged
            // and is never pre-checked from the job, so a job targeting it starts with nothing
            // selected.
            if (!AppSettings.Instance.IsFreemiumVersion)
            {
                OnlineStorages.Add(new OnlineStorage(OnlineTarget.Ellemex)
                {
                    IsChecked = false,
                    Name = ResourceProvider.LoadString("IDS_STORAGETYPE_ELLEMEX"),
                    ExtraInfo = OnlineStorageUtility.GetEmailByStorageType(OnlineTarget.Ellemex),
                    ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ELLEMEX"),
                    Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ELLEMEX"),
                    ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ELLEMEX"),
                    LoginUri = OnlineStorageUtility.GetEllemexStorageLoginUri()
                });
            }

            // FirstOrDefault gives a null Cloud when CloudManager holds no Google Drive entry, and
            // OnRightClick ignores storages in that state.
            OnlineStorage googledriveStorage = new OnlineStorage(OnlineTarget.GoogleDrive, CloudManager.Instance.CloudList.FirstOrDefault(cloud => cloud.CloudProvider == CloudStorageProvider.GoogleDrive))
            {
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_STORAGETYPE_GOOGLEDRIVE"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_GOOGLEDRIVE"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_GOOGLEDRIVE"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_GOOGLEDRIVE"),
                LoginUri = OnlineStorageUtility.GetGoogleDriveLoginUri(),
            };
            // Lets a change in sign-in state re-evaluate the Next button while the sign-in window
            // is open.
            googledriveStorage.PropertyChanged += Storage_PropertyChanged;
            if (checkedTarget == OnlineTarget.GoogleDrive)
                googledriveStorage.IsChecked = true;

            OnlineStorages.Add(googledriveStorage);

            // Built the same way as the Google Drive entry, with its Cloud looked up by the
            // OneDrive provider.
            OnlineStorage onedriveStorage = new OnlineStorage(OnlineTarget.OneDrive, CloudManager.Instance.CloudList.FirstOrDefault(cloud => cloud.CloudProvider == CloudStorageProvider.OneDrive))
            {
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_STORAGETYPE_ONEDRIVE"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ONEDRIVE"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ONEDRIVE"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_ONEDRIVE"),
                LoginUri = OnlineStorageUtility.GetOneDriveLoginUri()
            };

            onedriveStorage.PropertyChanged += Storage_PropertyChanged;
            if (checkedTarget == OnlineTarget.OneDrive)
                onedriveStorage.IsChecked = true;

            OnlineStorages.Add(onedriveStorage);
        }
        
        /// <summary>
        /// Ignores every property change except "IsLoged". On that change it recomputes
        /// CanGoForward and clears IsInAuthorizing, which also re-enables Back.
        /// </summary>
        private void Storage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "IsLoged") != 0) return;

            RefreshGoForwardStatus();

            IsInAuthorizing = false;
        }

        /// <summary>
        /// Next is enabled only for a selected storage whose IsLogedIn is true. For example, a null
        /// selection or a storage not yet signed in gives false.
        /// </summary>
        public void RefreshGoForwardStatus()
        {
            bool goForwardStatus = false;

            if (CurrentStorage != null && CurrentStorage.IsLogedIn)
            {
                goForwardStatus = true;
            }
            
            CanGoForward = goForwardStatus;
        }

        /// <summary>
        /// Single-selection handler for a click on a storage. It clears the other checks, selects
        /// the storage, and asks for sign-in when needed.
        /// </summary>
        private void OnCheckCategory(OnlineStorage onlineStorage)
        {
            if (onlineStorage == null) return;

            // The comparison is by reference, so exactly the clicked entry stays checked. An
            // argument that is not in the list leaves all entries unchecked and CurrentStorage
            // null.
            foreach (OnlineStorage storage in OnlineStorages)
            {
                if (onlineStorage == storage)
                {
                    storage.IsChecked = true;
                }
                else
                {
                    storage.IsChecked = false;
                }
            }

            OnlineStorage storage1 = OnlineStorages.FirstOrDefault(i => i.IsChecked == true);
            CurrentStorage = storage1;

            RefreshGoForwardStatus();

            // At this point CanGoForward is false with a selection, which means the selected
            // storage is not signed in. ShowDialog blocks until the window closes, and Back stays
            // disabled during that time.
            if (!CanGoForward && CurrentStorage != null)
            {
                IsInAuthorizing = true;

                SignInWindow signInWindow = new SignInWindow(CurrentStorage);
                signInWindow.ShowDialog();

                bool? ret = signInWindow.ButtonType == Theme.CustomControl.CommonDialogButtonType.OK;
                IsInAuthorizing = false;

                // A successful sign-in moves the wizard on to the next step. SaveData runs first
                // through OnGoForward, so the chosen account is saved into the job.
                if (CanGoBack && CurrentStorage != null && CurrentStorage.IsLogedIn)
                {
                    OnGoForward(null);
                }
            }
        }

        /// <summary>
        /// Handles a right-click by offering sign-out for a signed-in storage. A storage without a
        /// Cloud object is ignored.
        /// </summary>
        private void OnRightClick(OnlineStorage onlineStorage)
        {
            if (onlineStorage == null || onlineStorage.Cloud == null)
            {
                return;
            }

            // A storage that is not signed in is handled like a left click, through the command so
            // that its CanExcute check applies.
            if (!onlineStorage.IsLogedIn)
            {
                CheckCategoryCommand.Execute(onlineStorage);
                return;
            }

            string title = "Ellemex BackItUp";
            string content = ResourceProvider.LoadString("IDS_ONLINESTORAGE_LOGOUT_ALERT");
            string firstButton = ResourceProvider.LoadString("IDS_YES");
            string secondButton = ResourceProvider.LoadString("IDS_NO");

            bool? result = TaskDialogHelper.ShowTaskDialog(title, content, firstButton, secondButton, null);

            // Only a true result from the Yes/No dialog continues. A false or null result leaves
            // the account signed in.
            if (result == false || result == null)
            {
                return;
            }

            // After sign-out a fresh Cloud object is created and the entry refreshed, so the list
            // shows the storage as signed out.
            onlineStorage.Cloud.SignOut();
            onlineStorage.CreateCloud();
            onlineStorage.Refresh();

            switch (onlineStorage.Type)
            {
                case OnlineTarget.OneDrive:
                    this.DeleteAllOnlineJobs(OnlineTarget.OneDrive);
                    break;
                case OnlineTarget.Unknown:
                    // Unknown is routed to deletion as well, so signing out of an account whose
                    // type is Unknown removes every online job stored under Unknown. Ellemex has
                    // no case here, so its jobs are kept on sign-out.
                    this.DeleteAllOnlineJobs(OnlineTarget.Unknown);
                    break;
                case OnlineTarget.GoogleDrive:
                    this.DeleteAllOnlineJobs(OnlineTarget.GoogleDrive);
                    break;
            }

            // Clears a signed-out selection so that SaveData cannot write it into the job, and the
            // refresh below then disables Next.
            if (CurrentStorage == onlineStorage)
            {
                CurrentStorage.IsChecked = false;
                CurrentStorage = null;
            }

            RefreshGoForwardStatus();
        }


        /// <summary>
        /// Does nothing unless the parameters hold a BackupNaviInfo and a signed-in storage is
        /// selected. TargetPath and JobTarget are set for new and edited jobs alike. The email and
        /// OnlineTarget are set only for a new job, so an edited job keeps its recorded account.
        /// Option is created first if it is missing.
        /// </summary>
        private void SaveData()
        {
            BackupNaviInfo param = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (param == null)
            {
                return;
            }
            if (null != CurrentStorage && CurrentStorage.IsLogedIn)
            {
                string rootPath = CloudHelper.GetRootPath();
                param.TempJob.TargetPath = rootPath;
                param.TempJob.JobTarget = JobTarget.Online;

                if (param.IsCreateNew)
                {
                    if (param.TempJob.Option == null)
                    {
                        param.TempJob.Option = new BIUCore.Models.BackupOption();
                    }
                    param.TempJob.Option.OnlineUserEmail = CurrentStorage.Cloud.GetEmail();
                    param.TempJob.ExtendJobTarget.OnlineTarget = CurrentStorage.Type;
                }
            }
        }

        /// <summary>
        /// Saves only when the journal can step back. Otherwise it goes to the home view without
        /// saving.
        /// </summary>
        private void OnGoBack(object obj)
        {
            if (navigationJournal != null)
            {
                if (navigationJournal.CanGoBack)
                {
                    SaveData();

                    navigationJournal.GoBack();
                    return;
                }
            }
            else
            {
                NLogger.LogHelper.UILogger.Debug("navigationJournal is NULL");
            }
            ViewController.Instance.GotoHomeView(null);
        }
       
        /// <summary>
        /// Passes the same ComplexParamObject on, so the TempJob just updated by SaveData reaches
        /// the backup-sources step.
        /// </summary>
        private void OnGoForward(object obj)
        {
            SaveData();

            ViewController.Instance.GotoBackupSourcesViewViaParameters(ComplexParamObject);
        }

        /// <summary>
        /// Drops the selection when the current storage's IsLoged is not true. Assigning null runs
        /// the CurrentStorage setter, which reports NetworkDisconnected if the machine is offline.
        /// </summary>
        public void CancelLogIn()
        {
            if (CurrentStorage != null)
            {
                if (CurrentStorage.IsLoged != true)
                {
                    CurrentStorage.IsChecked = false;
                    CurrentStorage = null;
                }
            }
        }

        /// <summary>
        /// Loops over a ToList copy, so deletions that change BackupJobList do not disturb the
        /// enumeration. Restore points are removed only after a SUCCESS result, and every attempt
        /// is logged with its error code.
        /// </summary>
        private void DeleteAllOnlineJobs(OnlineTarget target)
        {
            if (UIJobManagerInstance.BackupJobList != null)
            {
                List<BackupJob> tempList = UIJobManagerInstance.BackupJobList.ToList();
                foreach (BackupJob job in tempList)
                {
                    if (job.JobTarget == JobTarget.Online
                        && job.ExtendJobTarget.OnlineTarget == target)
                    {
                        ErrorCode ret = UIJobManagerInstance.DeleteBackupJob(job);
                        if (ret == ErrorCode.SUCCESS)
                        {
                            BIUCore.DataManager.RestorePointManager.DeleteAllRestorePoint(job);
                        }
                        BackItUp.NLogger.LogHelper.UILogger.InfoFormat("========DeleteBackupJob:{0}, ErrorCode={1}", job, ret);
                    }
                }
            }
        }

        #region INavigationAware Members

        /// <summary>
        /// Returning true lets region navigation reuse this instance for any request that targets
        /// the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Stores the parameters and journal that ComposeUsageStorages, SaveData and OnGoBack read,
        /// enables Back, and recomputes Next for any existing selection.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ComplexParamObject = navigationContext.GetNavigationParameters();

            this.navigationJournal = navigationContext.NavigationService.Journal;

            CanGoBack = true;
            RefreshGoForwardStatus();
        }

        #endregion

        #region ICleanup Members

        /// <summary>
        /// Runs the full cleanup and suppresses the finalizer, since managed resources are released
        /// here.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With isCleanup true it unsubscribes and disposes each storage, then empties the list.
        /// The finalizer passes false and only marks the instance done, leaving other managed
        /// objects alone.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed) return;

            if (isCleanup)
            {
                foreach (OnlineStorage temp in OnlineStorages)
                {
                    temp.PropertyChanged -= Storage_PropertyChanged;
                    temp.Dispose();
                }
                OnlineStorages.Clear();
            }

            _alreadyDisposed = true;
        }

        ~OnlineStorageSelectionViewModel()
        {
            Cleanup(false);
        }
        #endregion


        /// <summary>
        /// Set by OnNavigatedTo and by the IsInAuthorizing setter. It notifies on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool CanGoBack
        {
            get { return canGoBack; }
            set
            {
                canGoBack = value;
                RaisePropertyChanged("CanGoBack");
            }
        }


        /// <summary>
        /// Recomputed by RefreshGoForwardStatus from the selected storage's sign-in state.
        /// </summary>
        public bool CanGoForward
        {
            get { return canGoForward; }
            set
            {
                canGoForward = value;
                RaisePropertyChanged("CanGoForward");
            }
        }

        private bool canGoBack;
        private bool canGoForward;
    }
}
