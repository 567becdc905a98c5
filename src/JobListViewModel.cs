/*
 * Backs a shared list view of backup plans: on each Loaded it publishes itself as the current
 * view, rebuilds one row view model per job from the job manager's sorted list and subscribes to
 * date events, and on Unloaded it unloads and disposes the rows and unsubscribes. Each row action
 * arrives as a command whose parameter is the row view model, and acts on that row's BackupJob
 * through DataManager. Deleting runs on a background worker, then removes the row on the UI
 * thread, moves the default to the first remaining row if needed and publishes
 * UIJobStatusChangedEvent, as setting a default also does.
 */
namespace BackItUp.Modules.Backup
{
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;
    using System;
    using BackItUp.NLogger;
    using System.Windows;
    using System.Windows.Media;
    using BackItUp.Infrastructure;
    using BackItUp.Infrastructure.Interface;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using Microsoft.Practices.Prism.Commands;
    using BackItUp.Infrastructure.Navigation;
    using BackItUp.Modules.Backup.Model;
    using BIUCore.Models;
    using BIUCore;
    using ErrorCode = BIUCore.Error.ErrorCode;
    using BackItUp.Infrastructure.Extensions;
    using Utilities.Common;
    using System.ComponentModel;
    using BIUCore.Cloud;
    using BackItUp.Theme;
    using BackItUp.Theme.CustomControl;
    using BIUCore.Event;
    using BackItUp.Infrastructure.Events;
    using System.Diagnostics;
    using System.Linq;
    

    /// <summary>
    /// MEF shares one instance per container, so Loaded and Unloaded can run on the same object
    /// many times, and each Loaded rebuilds the rows from scratch.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class JobListViewModel : ViewModelBase, IViewInfo, INavigationAware
    {
        private readonly BackItUpCommandsProxy commandProxy;
        /// <summary>
        /// MEF fills this property after the importing constructor returns, so it is read only when
        /// rows are built or a command runs, not in the constructor.
        /// </summary>
        [Import]
        public IRegionManager RegionManager { get; set; }
        public IEventAggregator EventAggregator { get; set; }
        public ICommand CreateBackupJobCommand { get; private set; }
        public ICommand RestoreCommand { get; private set; }
        public ICommand SetDefaultCommand { get; private set; }
        public ICommand OpenFilesLocationCommand { get; private set; }
        public ICommand DeleteJobCommand { get; private set; }
        public ICommand ToggleStatusCommand { get; private set; }
        public ICommand ShowErrorCommand { get; private set; }

        /// <summary>
        /// Raises change notification only when the value changes; it is true from the moment a
        /// delete is confirmed until that delete's background work completes.
        /// </summary>
        private bool _isWaiting = false;
        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            private set
            {
                if (_isWaiting != value)
                {
                    _isWaiting = value;
                    RaisePropertyChanged("IsWaiting");
                }
            }
        }

        /// <summary>
        /// Rows follow the order of SortedBackupJobList; rebuilding clears and refills this same
        /// collection rather than replacing it, so bindings keep pointing at one instance.
        /// </summary>
        private ObservableCollection<BackupJobListItemViewModel> _backupJobListItemList = new ObservableCollection<BackupJobListItemViewModel>();
        public ObservableCollection<BackupJobListItemViewModel> BackupJobListItemList
        {
            get
            {
                return _backupJobListItemList;
            }
            set
            {
                _backupJobListItemList = value;
                RaisePropertyChanged("BackupJobListItemList");
            }
        }

        /// <summary>
        /// Both dependencies are required and checked before anything is stored. All seven commands
        /// share the inherited CanExcute predicate, and the row commands expect a
        /// BackupJobListItemViewModel as their parameter.
        /// </summary>
        [ImportingConstructor]
        public JobListViewModel(IEventAggregator eventAggregator, BackItUpCommandsProxy commandProxy)
            : base()
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }
            if (commandProxy == null)
            {
                throw new System.ArgumentNullException("commandProxy");
            }

            this.commandProxy = commandProxy;
            this.EventAggregator = eventAggregator;

            this.CreateBackupJobCommand = new DelegateCommand<object>(this.OnCreateBackupJob, this.CanExcute);
            this.RestoreCommand = new DelegateCommand<object>(this.OnRestore, this.CanExcute);
            this.SetDefaultCommand = new DelegateCommand<object>(this.OnSetDefault, this.CanExcute);
            this.OpenFilesLocationCommand = new DelegateCommand<object>(this.OnOpenFilesLocation, this.CanExcute);

            this.DeleteJobCommand = new DelegateCommand<object>(this.OnDeleteJob, this.CanExcute);
            this.ToggleStatusCommand = new DelegateCommand<object>(this.OnToggleStatus, this.CanExcute);
            this.ShowErrorCommand = new DelegateCommand<object>(this.OnShowError, this.CanExcute);
        }

        /// <summary>
        /// Order matters here: listeners of CurrentViewUpdatedEvent learn the active view first,
        /// then the rows are filled, then the date handler is attached.
        /// </summary>
        public override void Loaded(object sender, RoutedEventArgs e)
        {
            base.Loaded(sender, e);
            this.EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);
            InitBackupJobList();
            DateEvent.SharedInstance.addEventHandler(new EventHandler(DateEventHandler));
        }

        /// <summary>
        /// Each row is unloaded and then disposed before the list is cleared. The unsubscribe
        /// builds a new delegate for the same method and target, which compares equal to the one
        /// added in Loaded.
        /// </summary>
        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
            foreach (BackupJobListItemViewModel vm in BackupJobListItemList)
            {
                vm.Unloaded(sender, e);
                vm.Dispose();
            }
            BackupJobListItemList.Clear();
            DateEvent.SharedInstance.removeEventHandler(new EventHandler(DateEventHandler));
        }

        #region BackupJobListItem
        private void InitBackupJobList()
        {
            // The list is cleared first because this runs on every Loaded and after a default
            // change; without it, rows would be duplicated. The old rows let go of their jobs.
            foreach (BackupJobListItemViewModel vm in this.BackupJobListItemList)
            {
                vm.Dispose();
            }
            this.BackupJobListItemList.Clear();

            foreach (BIUCore.Models.BackupJob job in DataManager.UIJobManagerInstance.SortedBackupJobList)
            {
                // Each row gets the shared event aggregator and the imported region manager.
                BackupJobListItemViewModel item = new BackupJobListItemViewModel(job, EventAggregator);
                item.RegionManager = this.RegionManager;
                this.BackupJobListItemList.Add(item);
            }
        }

        #endregion


        #region ICommand
        /// <summary>
        /// Registers BackupSourcesView in MainRegion and navigates there with a BackupNaviInfo
        /// marked as new. It holds two separately created blank backup jobs and is passed under the
        /// shared job-utility key.
        /// </summary>
        private void OnCreateBackupJob(object parameter)
        {
            var JobView = this.RegionManager.Regions["MainRegion"];
            ViewController.Instance.AddView("MainRegion", "BackupSourcesView", typeof(BackupSourcesView));
            Uri sourceView = new Uri("BackupSourcesView", UriKind.Relative);

            NavigationParameters param = new NavigationParameters();
            BackupNaviInfo backupUtility = new BackupNaviInfo();
            backupUtility.IsCreateNew = true;
            backupUtility.OriginalJob = Job.CreateNewJob(JobType.Backup) as BIUCore.Models.BackupJob;
            backupUtility.TempJob = Job.CreateNewJob(JobType.Backup) as BIUCore.Models.BackupJob;
            param.Add(Utilities.Common.StringConstant.PARAM_KEY_BACKUP_JOBUTILITY, backupUtility);

            JobView.RequestNavigate(sourceView, param);
        }
        /// <summary>
        /// Hands the row's job to the restore flow; a row without a job does nothing.
        /// </summary>
        private void OnRestore(object obj)
        {
            BIUCore.Models.BackupJob bkJob = (obj as BackupJobListItemViewModel).BackupJob;
            if (bkJob == null)
            {
                return;
            }
            ViewController.Instance.GotoRestoreSourcesView(bkJob);
        }


        /// <summary>
        /// After the default changes, the whole list is rebuilt from the sorted list rather than
        /// patched, and then listeners are told which job changed.
        /// </summary>
        private void OnSetDefault(object obj)
        {
            BIUCore.Models.BackupJob item = (obj as BackupJobListItemViewModel).BackupJob;
            if (item == null)
            {
                return;
            }
            DataManager.UIJobManagerInstance.SetDefaultBackupJob(item);
            this.InitBackupJobList();
            var e = new UIJobStatusChangedEvent()
            {
                Job = item
            };

            this.EventAggregator.GetEvent<UIJobStatusChangedEvent>().Publish(e);

        }

        /// <summary>
        /// Only cloud-storage jobs produce a link; for any other target, or when no URL comes back,
        /// the method returns without opening anything. The second argument is true only when a
        /// signed-in cloud user's email matches the job's online email.
        /// </summary>
        private void OnOpenFilesLocation(object obj)
        {
            BIUCore.Models.BackupJob item = (obj as BackupJobListItemViewModel).BackupJob;
            if (item == null)
            {
                return;
            }

            string path = string.Empty;

            if (item.JobTarget == JobTarget.CloudStorage)
            {
                path = CloudHelper.GetShortenerUrl(CloudHelper.ShortenerUrlKeyword.MyFilesInLastBackup,
                    DataManager.MyCloudInstance.IsSignedIn
                    && DataManager.MyCloudInstance.User != null && DataManager.MyCloudInstance.User.Email == item.Option.OnlineUserEmail, false);
            }

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string onlineEmail = item.Option.OnlineUserEmail;
            if (!string.IsNullOrEmpty(onlineEmail))
            {
                path += "?email=";
                path += Uri.EscapeDataString(onlineEmail);
            }

            LogHelper.UILogger.DebugFormat("Open url: {0}", path);
            Utility.OnStartProcess(path);
        }

        /// <summary>
        /// Asks for confirmation first, and only an explicit true from the dialog goes on. The
        /// keep-backups choice returned by the dialog decides whether stored backup data is also
        /// removed.
        /// </summary>
        private void OnDeleteJob(object obj)
        {
            var item = obj as BackupJobListItemViewModel;
            BIUCore.Models.BackupJob bkJob = item.BackupJob;
            bool isKeepBackups = true;
            var ret = ShowDeleteJobTaskDialog(bkJob, out isKeepBackups);
            if (!ret.HasValue || ret != true)
            {
                return;
            }

            IsWaiting = true;
            bool isDeleted = false;
            // The deletion runs off the UI thread, and the lambdas share isDeleted and
            // isKeepBackups through closure. Restore points are removed only when deleting the
            // plan returns Successful.
            var bgworker = new BackgroundWorker();
            bgworker.DoWork += (s, e) =>
            {
                if(DataManager.UIJobManagerInstance.DeleteBackupJob(bkJob) == ErrorCode.Successful)
                {
                    isDeleted = true;
                    DataManager.RestorePointManager.DeleteAllRestorePoint(bkJob);
                    if (!isKeepBackups)
                    {
                        DataManager.RestorePointManager.DeleteBackUpData(bkJob);
                    }
                }
            };

            bgworker.RunWorkerCompleted += (s, e) =>
            {
                // This runs whether DoWork returned normally or threw; the row is removed only
                // when the plan itself was deleted.
                if (isDeleted)
                {
                    OnAfterJobDeleted(item);
                }
                IsWaiting = false;
                RaisePropertyChanged("BackupJobListItemList");
            };

            bgworker.RunWorkerAsync();
        }

        /// <summary>
        /// Flips activation: an active job is deactivated and an inactive one is activated. No list
        /// rebuild or event follows here.
        /// </summary>
        private void OnToggleStatus(object obj)
        {
            BackupJobListItemViewModel model = obj as BackupJobListItemViewModel;
            if (model == null)
            {
                return;
            }

            BIUCore.Models.BackupJob job = model.BackupJob;
            if (job == null)
            {
                return;
            }
            if (job.IsActived)
            {
                DataManager.UIJobManagerInstance.DeactiveJob(job);
            }
            else
            {
                DataManager.UIJobManagerInstance.ActiveJob(job);
            }

        }

        /// <summary>
        /// The job's own special-error handling comes first; the modal result dialog is shown only
        /// when HandleSpecialError returns false.
        /// </summary>
        private void OnShowError(object obj)
        {
            BackupJobListItemViewModel model = obj as BackupJobListItemViewModel;
            if (model == null)
            {
                return;
            }

            BIUCore.Models.BackupJob job = model.BackupJob;
            if (job == null)
            {
                return;
            }

            if (job.HandleSpecialError())
            {
                return;
            }

            var wnd = new ActionResultDialog(job);
            wnd.ShowDialog();
        }
        #endregion // ICommand

        /// <summary>
        /// Static, so it can be called without a list instance. isKeepBackups starts true, and the
        /// dialog with the keep-backups option is shown only for targets other than CloudStorage
        /// and GoogleDrive, so online jobs return with it still true. The dialog's nullable result
        /// is returned unchanged.
        /// </summary>
        public static bool? ShowDeleteJobTaskDialog(BackupJob jobData, out bool isKeepBackups)
        {
            if (jobData == null)
            {
                throw new ArgumentNullException("Can't be null for ShowDeleteJobTaskDialog");
            }

            bool isOnline = jobData.JobTarget == JobTarget.CloudStorage || jobData.JobTarget == JobTarget.GoogleDrive;

            // Fixed at 1, so the branch below depends only on isOnline.
            int needCheckForOption = 1;

            string instruction = ResourceProvider.LoadString("IDS_CONFIRM_PLEASE");
            string content = null;
            content = ResourceProvider.LoadString("IDS_DELETEJOB_DESCRIPTION") 
                + "\r\n\r\n" +ResourceProvider.LoadString("IDS_DELETEJOB_HEADING");
            string labelBtn1 = ResourceProvider.LoadString("IDS_DELETEJOB_YES");
            string labelBtn2 = ResourceProvider.LoadString("IDS_DELETEJOB_NO");

            bool? result = null;
            isKeepBackups = true;
            
            if (needCheckForOption != 0 && !isOnline)
            {
                // isKeepBackups goes by ref, so the dialog's choice comes back through it.
                result = TaskDialogHelper.ShowTaskDialog(instruction, content, labelBtn1, labelBtn2, string.Empty, unchecked((int)CustomTaskDialog.CustomTaskButtons.Button1), true, ref isKeepBackups);
            }
            else
            {
                result = TaskDialogHelper.ShowTaskDialog(instruction, content, labelBtn1, labelBtn2, string.Empty);
            }
            return result;
        }

        /// <summary>
        /// When called from another thread it re-invokes itself synchronously on the dispatcher, so
        /// the collection is changed only on the UI thread; with no Application it does nothing.
        /// </summary>
        private void OnAfterJobDeleted(BackupJobListItemViewModel e)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action<BackupJobListItemViewModel>(OnAfterJobDeleted), e);
                return;
            }

            this.BackupJobListItemList.Remove(e);
            
            // If the removed job was the default, the first remaining row becomes the default.
            if (e.BackupJob != null && e.BackupJob == DataManager.UIJobManagerInstance.DefaultBackupJob)
            {
                if (this.BackupJobListItemList.Count > 0)
                {
                    BackupJobListItemViewModel itemVm = this.BackupJobListItemList.First();
                    if (itemVm != null && itemVm.BackupJob != null)
                    {
                        BackupJob item = itemVm.BackupJob;
                        DataManager.UIJobManagerInstance.SetDefaultBackupJob(item);
                    }
                }
                else
                {//This is the last job.Then we should clean the default job.
                    DataManager.UIJobManagerInstance.SetDefaultBackupJob(null);
                }
            }

            // The event carries whatever is default after the change, which is null once the last
            // default has been cleared.
            var ne = new UIJobStatusChangedEvent()
            {
                Job = DataManager.UIJobManagerInstance.DefaultBackupJob
            };

            this.EventAggregator.GetEvent<UIJobStatusChangedEvent>().Publish(ne);
        }

        /// <summary>
        /// Only DateEventArgs trigger a refresh, and then every job in the manager's list
        /// recomputes its status, not only the rows shown.
        /// </summary>
        private void DateEventHandler(object sender, EventArgs e)
        {
            LogHelper.UILogger.Debug("DateEventHandler");
            if (e is DateEventArgs)
            {
                foreach(BackupJob job in DataManager.UIJobManagerInstance.SortedBackupJobList)
                {
                    job.JobStatus.RefreshState();
                }
            }
        }

        #region IViewInfo
        /// <summary>
        /// A fixed name identifies this view, while the description comes from resources and the
        /// icon is always null.
        /// </summary>
        public string ViewName
        {
            get
            {
                return "JobListView";
            }
        }

        public string ViewDescripton
        {
            get
            {
                return ResourceProvider.LoadString("IDS_CREATE_BACKUP_PLAN");
            }
        }

        public ImageSource Icon
        {
            get
            {
                return null;
            }
        }
        #endregion // IViewInfo

        #region INavigationAware
        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to its view; the
        /// navigation callbacks are empty because refreshing happens in Loaded.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        #endregion // INavigationAware
    }
}
