/*
 * Runs the screen where the user picks a backup task (local copy, snapshot, sync or online copy)
 * from a fixed list of four JobTask entries, with one of them current. Loaded subscribes to
 * target-selection and type-selection events and to cloud list changes. When the navigation
 * parameters already hold a job, Loaded also publishes that job's type again. Unloaded removes the
 * same subscriptions. Selection handlers set CurrentTask, and for a cloud target they rewrite the
 * online entry's texts with storage and space details. Going forward writes the choice into the
 * shared BackupNaviInfo held in ComplexParamObject, which OnNavigatedTo supplies, then opens the
 * next view.
 */
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using BackItUp.Modules.Backup.Event;
using BackItUp.Modules.Backup.Model;
using BIUCore.Cloud;
using BIUCore.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Utilities;
using Utilities.Common;
using Utilities.Extensions;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// NonShared makes the MEF container build a new view model for each import, so the task list,
    /// its resource strings and the selection state below are created afresh for each composed
    /// screen.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class BackupTypeSelectionViewModelEX : ViewModelBase, IViewInfo, IEllemexGuideTracking, INavigationAware, ICleanup, INavigationExtension
    {
        #region Fields

        /// <summary>
        /// navigationJournal
        /// </summary>
        private IRegionNavigationJournal navigationJournal;

        /// <summary>
        /// 云
        /// </summary>
        private BackupTargetOnlineDeviceInfo onlineTargetInfo = null;

        /// <summary>
        /// 数据源
        /// </summary>
        private ReadOnlyCollection<JobTask> tasks = new ReadOnlyCollection<JobTask>(new List<JobTask>()
        {
            new JobTask
            {
                // Copy is first, but the constructor and the sign-out handler find it by type, not
                // by position. The collection itself is read-only, yet its JobTask objects are
                // edited later (the online entry's texts and OnlineTarget), and those edits last
                // for this instance. The local entries join several resource strings with spaces
                // into one description paragraph.
                Type = JobTask.JobTaskType.Copy,
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_SELECTED"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_NORMAL"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_SELECTED"),
                Introduction = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY"),
                Descriptions = new List<string>()
                {
                    string.Join(" ", new List<string>()
                    {
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY_DESCRIPTION1"),
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY_DESCRIPTION2"),
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY_DESCRIPTION3"),
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY_DESCRIPTION4"),
                    })
                }
            },
            new JobTask
            {
                Type = JobTask.JobTaskType.Snapshot,
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_SELECTED"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_NORMAL"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_SELECTED"),
                Introduction = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT"),
                Descriptions = new List<string>() 
                {
                    string.Join(" ", new List<string>() 
                    {
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT_DESCRIPTION1"),
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT_DESCRIPTION2"),
                        ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT_DESCRIPTION3"),
                    })
                }
            },
            new JobTask
            {
                Type = JobTask.JobTaskType.Sync,
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_BACKUP_SYNC_SUBJECT"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_SELECTED"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_NORMAL"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_SELECTED"),
                Introduction = ResourceProvider.LoadString("IDS_BACKUP_SYNC_INTRODUCTION"),
                Descriptions = new List<string>()
                {
                    ResourceProvider.LoadString("IDS_BACKUP_SYNC_DESCRIPTION1")
                }
            },
            new JobTask
            {
                Type = JobTask.JobTaskType.Online,
                IsChecked = false,
                Name = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_COPY"),
                ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_SELECTED"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_NORMAL"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCLOUD_SELECTED"),
                Introduction = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_COPY"),
                Descriptions = new List<string>()
                {
                    ResourceProvider.LoadString("IDS_BACKUP_ONLINE_DESCRIPTION_DEFAULT")
                }
            }
        });

        /// <summary>
        /// current task
        /// </summary>
        private JobTask currentTask;

        /// <summary>
        /// 云空间 Visible
        /// </summary>
        private Visibility onlineTargetVisibility = Visibility.Collapsed;

        /// <summary>
        /// ItemsCount
        /// </summary>
        private int itemsCount = 2;

        /// <summary>
        /// Flag: Has Dispose already been called?
        /// </summary>
        private bool _alreadyDisposed = false;

        #endregion

        #region properties

        /// <summary>
        /// RegionManager
        /// </summary>
        [Import]
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// current task
        /// </summary>
        public JobTask CurrentTask
        {
            get { return currentTask; }
            set
            {
                // There is no equality check, so assigning the same task again still raises both
                // notifications and sends tracking.
                currentTask = value;
                RaisePropertyChanged(() => CurrentTask);
                // CanGoForward is computed from CurrentTask, so bindings to it must be told to
                // re-read whenever the task changes.
                RaisePropertyChanged(() => CanGoForward);
                // Tracking is sent on every assignment, including the default set in the
                // constructor.
                EllemexGuideHelper.SendEllemexGuideTracking(this);
            }
        }

        /// <summary>
        /// 云空间 Visible
        /// </summary>
        public Visibility OnlineTargetVisibility
        {
            get { return onlineTargetVisibility; }
            set
            {
                onlineTargetVisibility = value;
                RaisePropertyChanged(() => OnlineTargetVisibility);
            }
        }

        /// <summary>
        /// Starts at 2; Loaded sets it to 1 when the online storage feature is hidden and to 2 when
        /// it is shown.
        /// </summary>
        public int ItemsCount
        {
            get { return itemsCount; }
            set
            {
                itemsCount = value;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        /// <summary>
        /// All three commands use the same CanExcute predicate and are created once in the
        /// constructor.
        /// </summary>
        public ICommand GoBackCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        public ICommand OpenDetailsCommand { get; private set; }

        /// <summary>
        /// EventAggregator
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        #endregion

        #region Implement INavigationUI
        /// <summary>
        /// code required for initializing the ViewModel
        /// </summary>
        /// <param name="eventAggregator">global event routing service</param>
        [ImportingConstructor]
        public BackupTypeSelectionViewModelEX(IEventAggregator eventAggregator)
            : base()
        {
            // The aggregator is checked before any command is built, so a null argument leaves no
            // half-built instance.
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            GoBackCommand = new DelegateCommand<object>(OnGoBack, CanExcute);
            GoForwardCommand = new DelegateCommand<object>(OnGoForward, CanExcute);
            OpenDetailsCommand = new DelegateCommand<object>(OnOpenDetails, CanExcute);
            EventAggregator = eventAggregator;
            // Copy is preselected, so CanGoForward is true from the start. This assignment also
            // raises notifications and sends tracking while construction is still running.
            CurrentTask = tasks.FirstOrDefault(task => task.Type == JobTask.JobTaskType.Copy);
        }

        public override void Loaded(object sender, RoutedEventArgs e)
        {
            base.Loaded(sender, e);
            // Forgets any cloud target from an earlier visit. A cloud job is only built again
            // after OnBackupTargetSelected supplies a new online target.
            onlineTargetInfo = null;
            OnlineTargetVisibility = EllemexLicenseManager.Instance.IsVisibilityForOnlineStorageFeature() ? Visibility.Visible : Visibility.Collapsed;
            // Example: with the feature hidden, visibility is Collapsed and ItemsCount becomes 1;
            // with it shown, 2.
            ItemsCount = OnlineTargetVisibility == Visibility.Collapsed ? 1 : 2; //"Local Copy" and "Snapshot" are the first two tasks

            // Announces this view model as the current view before the selection events are
            // subscribed.
            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);
            // UIThread delivery lets the handlers set bound properties such as CurrentTask
            // directly.
            EventAggregator.GetEvent<BackupTargetSelectedEvent>().Subscribe(OnBackupTargetSelected, ThreadOption.UIThread);
            EventAggregator.GetEvent<BackupTypeSelectedEvent>().Subscribe(OnBackupTypeSelected, ThreadOption.UIThread);
            // The singleton's event keeps this instance reachable until Unloaded removes the
            // handler.
            CloudManager.Instance.CloudListChanged += Instance_CloudListChanged;
            // A previous choice is restored only when parameters exist and carry a BackupNaviInfo
            // whose TempJob and Option are both set.
            if (ComplexParamObject != null)
            {
                BackupNaviInfo backupNaviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (backupNaviInfo != null && backupNaviInfo.TempJob != null && backupNaviInfo.TempJob.Option != null)
                {
                    // For a cloud job, a stored email means an account was already chosen, so the
                    // account and its target are announced. Without an email, Copy is announced
                    // instead.
                    if (backupNaviInfo.TempJob.JobTarget == JobTarget.Cloud)
                    {
                        //if cloudUserEmail is not empty it means this job is candidated to jump to sources screen when user back from next screen
                        //so we need to tell back up job selection screen select the cloud job
                        if (!string.IsNullOrEmpty(backupNaviInfo.TempJob.Option.OnlineUserEmail))
                        {
                            EventAggregator.GetEvent<OnlineAccountSelectedEvent>().Publish(new OnlineAccountSelectedEventArgs()
                            {
                                OnlineTarget = backupNaviInfo.TempJob.ExtendJobTarget.OnlineTarget,
                                Email = backupNaviInfo.TempJob.Option.OnlineUserEmail
                            });
                        }
                        else
                        {
                            EventAggregator.GetEvent<TypeSelectedEvent>().Publish(new TypeSelectedEventArgs() { JobTaskType = JobTask.JobTaskType.Copy });
                        }
                    }
                    else
                    {
                        // New jobs from UpdateBackupJobNavigationParameters are all
                        // JobType.Backup, with IsCopyBackup false only for Snapshot. The flag
                        // therefore carries the copy-versus-snapshot choice back into the task
                        // type.
                        JobTask.JobTaskType type = JobTask.JobTypeToJobTaskType(backupNaviInfo.TempJob.Type, backupNaviInfo.TempJob.ExtendJobTarget.IsCopyBackup);
                        EventAggregator.GetEvent<TypeSelectedEvent>().Publish(new TypeSelectedEventArgs() { JobTaskType = type });
                    }
                }
            }
        }

        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors the subscriptions made in Loaded, so a later Loaded on the same instance
            // does not subscribe twice.
            EventAggregator.GetEvent<BackupTargetSelectedEvent>().Unsubscribe(OnBackupTargetSelected);
            EventAggregator.GetEvent<BackupTypeSelectedEvent>().Unsubscribe(OnBackupTypeSelected);
            CloudManager.Instance.CloudListChanged -= Instance_CloudListChanged;
            base.Unloaded(sender, e);
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// event CloudListChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Instance_CloudListChanged(object sender, BIUCore.Cloud.CloudManagerListChangedEventArgs e)
        {
            // Only acts while the online task is current and a cloud entity is remembered; every
            // other change is ignored.
            if (CurrentTask.Type != JobTask.JobTaskType.Online || onlineTargetInfo == null || onlineTargetInfo.CloudEntity == null)
            {
                return;
            }

            // The change must name the same provider and an equal email under the
            // culture-sensitive, case-sensitive comparison of string.Compare.
            if (e.Provider == onlineTargetInfo.CloudEntity.CloudProvider && string.Compare(e.Email, onlineTargetInfo.CloudEntity.GetEmail()) == 0)
            {
                switch (e.Type)
                {
                    // For this change type the entity's IsSignedIn is read after the change. When
                    // it is false, the target is dropped and Copy becomes current, so going
                    // forward no longer builds a cloud job for that account. Other change types do
                    // nothing.
                    case CloudManagerListChangedEventArgs.ListChangedType.OnlineUserSignIn:
                        //if the online-account logged out, we should switch to the first task which is "Add Copy"; a sign-in keeps it
                        if (!onlineTargetInfo.CloudEntity.IsSignedIn)
                        {
                            onlineTargetInfo = null;
                            CurrentTask = tasks.FirstOrDefault(task => task.Type == JobTask.JobTaskType.Copy);
                        }
                        break;
                }                              
            }
        }


        /// <summary>
        /// when Selected Type, send message
        /// </summary>
        private void OnBackupTypeSelected(BackupTypeSelectedEventArgs obj)
        {
            // Choosing a type always clears the cloud target. Even picking Online here leaves it
            // null until a target event arrives, and UpdateBackupJobNavigationParameters would
            // then write a Local job.
            onlineTargetInfo = null;
            // If no entry has the event's type, CurrentTask becomes null and CanGoForward turns
            // false.
            CurrentTask = tasks.FirstOrDefault(task => task.Type == obj.BackupTypeInfo.Type);
        }

        /// <summary>
        /// when Selected Target, send message
        /// </summary>
        private void OnBackupTargetSelected(BackupTargetSelectedEventArgs obj)
        {
            // The cast yields null when the device info is not an online target, which for a Cloud
            // target means no account has been picked yet.
            onlineTargetInfo = obj.BackupTargetDeviceInfo as BackupTargetOnlineDeviceInfo;

            // Only Cloud is handled. For other targets only onlineTargetInfo changes, and
            // CurrentTask stays as it was.
            switch (obj.JobTarget)
            {
                case JobTarget.Cloud:
                    // With no account chosen, the storage selection view opens, preselected with
                    // the online entry's OnlineTarget if that entry is current, and otherwise with
                    // Unknown.
                    if (onlineTargetInfo == null)
                    {
                        //jump to the online storage selection screen, and at the mean time set the selected cloud vendor type
                        OnlineTarget onlineTarget = OnlineTarget.Unknown;
                        if(CurrentTask != null && CurrentTask.Type == JobTask.JobTaskType.Online)
                        {
                            onlineTarget = this.CurrentTask.OnlineTarget;
                        }
                        ViewController.Instance.GotoBackupOnlineStorageSelectionView(null, onlineTarget);
                        break;
                    }
                    CurrentTask = tasks.FirstOrDefault(task => task.Type == JobTask.JobTaskType.Online);
                    CurrentTask.OnlineTarget = onlineTargetInfo.OnlineTarget;

                    IList<string> textList = new List<string>();
                    // The template carries [STORAGE_NAME] and [STORAGE_INFO] placeholders. For
                    // targets other than the two listed, [STORAGE_NAME] stays unreplaced and
                    // Introduction keeps its previous text.
                    string description1 = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_DESCRIPTION_TODRIVE");
                    switch (onlineTargetInfo.OnlineTarget)
                    {
                        case OnlineTarget.GoogleDrive:
                            description1 = description1.Replace("[STORAGE_NAME]", "Google Drive");
                            CurrentTask.Introduction = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_COPY_INTRODUCTION").Replace("[STORAGE_NAME]", "Google Drive");
                            break;
                        case OnlineTarget.SkyDrive:
                            description1 = description1.Replace("[STORAGE_NAME]", "Microsoft OneDrive");
                            CurrentTask.Introduction = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_COPY_INTRODUCTION").Replace("[STORAGE_NAME]", "Microsoft OneDrive");
                            break;
                    }
                    // Both sizes are converted to double and formatted before they are put into
                    // the space text.
                    var usedSpace = ((double)onlineTargetInfo.UsedSpace).ToFileSizeWithValidNumber();
                    var totalSize = ((double)onlineTargetInfo.TotalSize).ToFileSizeWithValidNumber();
                    var spaceInfo = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_SPACE").Replace("[USED_SPACE]", usedSpace).Replace("[TOTAL_SPACE]", totalSize);
                    // Example: device text X and a space text Y replace [STORAGE_INFO] with "X Y".
                    textList.Add(description1.Replace("[STORAGE_INFO]",string.Format("{0} {1}", onlineTargetInfo.Text, spaceInfo)));

                    // Descriptions is replaced as a whole, so the default online description from
                    // the field initializer is gone for the rest of this instance.
                    textList.Add(ResourceProvider.LoadString("IDS_BACKUP_ONLINE_DESCRIPTION_CHECKDETAILS"));
                    CurrentTask.Descriptions = textList;
                    break;
            }
        }

        /// <summary>
        /// 绑定navigationParameters
        /// </summary>
        /// <param name="navigationParameters"></param>
        private bool UpdateBackupJobNavigationParameters(NavigationParameters navigationParameters)
        {
            // Returns false and leaves the parameters untouched when OnNavigatedTo has not yet
            // supplied a journal.
            if (navigationJournal == null)
            {
                return false;
            }

            // Only Copy, Online and Snapshot describe a backup job; Sync returns false here.
            if (CurrentTask.Type != JobTask.JobTaskType.Copy && CurrentTask.Type != JobTask.JobTaskType.Online && CurrentTask.Type != JobTask.JobTaskType.Snapshot)
            {
                return false;
            }

            bool isSnapshot = CurrentTask.Type == JobTask.JobTaskType.Snapshot;

            // Reads from ComplexParamObject but writes to the argument. OnGoForward passes
            // ComplexParamObject itself, so both are the same object there.
            BackupNaviInfo param = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (param == null)
            {
                // IsCreateNew is true only when no BackupNaviInfo was passed in, and it decides
                // below whether the cloud email and provider are written.
                param = new BackupNaviInfo();
                param.IsCreateNew = true;
            }

            // Missing jobs are filled with new backup jobs, so the lines below can read
            // ExtendJobTarget without checks.
            if (param.OriginalJob == null)
            {
                param.OriginalJob = Job.CreateNewJob(JobType.Backup) as BackupJob;
            }

            if (param.TempJob == null)
            {
                param.TempJob = Job.CreateNewJob(JobType.Backup) as BackupJob;
            }
            // Example: Copy and Online set IsCopyBackup true and Snapshot sets it false, on both
            // jobs so that they agree.
            if (!isSnapshot)
            {
                param.OriginalJob.ExtendJobTarget.IsCopyBackup = true;  //Copy Backup
                param.TempJob.ExtendJobTarget.IsCopyBackup = true;  //Copy Backup
            }
            else
            {
                param.OriginalJob.ExtendJobTarget.IsCopyBackup = false;  //For Snapshot
                param.TempJob.ExtendJobTarget.IsCopyBackup = false;  //for Snapshot
            }


            //根据 onlineTargetInfo 绑定数据
            if (onlineTargetInfo != null)
            {
                // A cloud job targets the cloud root path returned by CloudHelper.
                string rootStr = CloudHelper.GetRootPath();
                param.TempJob.TargetPath = rootStr;
                param.TempJob.JobTarget = JobTarget.Cloud;
                // Email and provider are written only for new jobs. An existing job keeps its
                // stored account even if a different one was picked here.
                if (param.IsCreateNew)
                {
                    if (param.TempJob.Option == null)
                    {
                        param.TempJob.Option = new BackupOption();
                    }
                    param.TempJob.Option.OnlineUserEmail = onlineTargetInfo.CloudEntity.GetEmail();
                    param.TempJob.ExtendJobTarget.OnlineTarget = onlineTargetInfo.OnlineTarget;
                }
            }
            else
            {
                // Local jobs get an empty path and an empty email, so a job that was a cloud job
                // earlier does not keep its account.
                param.TempJob.TargetPath = string.Empty;
                param.TempJob.JobTarget = JobTarget.Local;
                if (param.TempJob.Option != null)
                {
                    param.TempJob.Option.OnlineUserEmail = string.Empty;
                }
            }
            // Stores the job info under the key that Loaded reads back when the user returns to
            // this screen.
            navigationParameters.Update(StringConstant.PARAM_KEY_BACKUP_JOBUTILITY, param);

            return true;
        }

        #endregion

        #region Click Methods

        /// <summary>
        /// OnGoForward, OnVendorSelectedItemChanged 
        /// </summary>
        /// <param name="obj"></param>
        private void OnGoForward(object obj)
        {
            // With no task selected, forward does nothing, matching CanGoForward being false.
            if (CurrentTask == null)
            {
                return;
            }

            switch (CurrentTask.Type)
            {
                //online 也走 source 选择
                case JobTask.JobTaskType.Online:
                    // Online goes through the same sources screen as local jobs; the cloud or
                    // local choice is already encoded in the parameters.
                    UpdateBackupJobNavigationParameters(ComplexParamObject);
                    ViewController.Instance.GotoBackupSourcesViewViaParameters(ComplexParamObject);
                    break;
                case JobTask.JobTaskType.Snapshot:
                case JobTask.JobTaskType.Copy:
                    UpdateBackupJobNavigationParameters(ComplexParamObject);
                    ViewController.Instance.GotoBackupSourcesViewViaParameters(ComplexParamObject);
                    break;
                case JobTask.JobTaskType.Sync:
                    // Sync writes no job parameters and opens its own folder selection view.
                    ViewController.Instance.GotoSyncFolderSelectView();
                    break;
            }
        }

        /// <summary>
        /// onGoBack
        /// </summary>
        /// <param name="obj"></param>
        private void OnGoBack(object obj)
        {
            // Back always returns to the home view, whatever the selection.
            ViewController.Instance.GotoHomeView();
        }

        /// <summary>
        /// 单击事件处理操作跳转到OnlineGuideWindow
        /// </summary>
        /// <param name="obj"></param>
        private void OnOpenDetails(object obj)
        {
            // Details exist only for the online task.
            if (CurrentTask == null || CurrentTask.Type != JobTask.JobTaskType.Online)
            {
                return;
            }

            // Show opens a non-modal window and returns at once, so each click opens another
            // window for the current OnlineTarget.
            OnlineGuideWindow window = new OnlineGuideWindow(CurrentTask.OnlineTarget);
            window.Show();
        }
        #endregion

        #region Content Properties
        /// <summary>
        /// Gets or sets ViewName
        /// </summary>
        public string ViewName
        {
            get { return "BackupTypeSelectionViewEX"; }
        }

        /// <summary>
        /// Gets or sets ViewDescripton
        /// </summary>
        public string ViewDescripton
        {
            // The description is loaded from resources on every read.
            get { return ResourceProvider.LoadString("IDS_BACKUP_PICKTASK"); }
        }

        /// <summary>
        /// Gets or sets Icon
        /// </summary>
        public ImageSource Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets operation level one
        /// </summary>
        public int ContextOperationLevelOne
        {
            get { return (int)ContextConstant.OperationLevelOne.BackupType; }
        }

        /// <summary>
        /// Gets or sets operation level two
        /// </summary>
        public int ContextOperationLevelTwo
        {
            get
            {
                // None is returned when no task is selected or its type matches no case.
                int ret = (int)ContextConstant.OperationLevelTwo.None;

                if (CurrentTask != null)
                {
                    switch (this.CurrentTask.Type)
                    {
                        case JobTask.JobTaskType.Copy:
                            ret = (int)ContextConstant.OperationLevelTwo.LocalCopy;
                            break;
                        case JobTask.JobTaskType.Snapshot:
                            ret = (int)ContextConstant.OperationLevelTwo.LocalSnapshot;
                            break;
                        case JobTask.JobTaskType.Sync:
                            ret = (int)ContextConstant.OperationLevelTwo.Sync;
                            break;
                        case JobTask.JobTaskType.Online:
                            // The online task reports the local-copy-to-cloud level.
                            ret = (int)ContextConstant.OperationLevelTwo.LocalCopyToCloud;
                            break;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets or sets operation level three
        /// </summary>
        public int ContextOperationLevelThree
        {
            // Levels three and four, screen, error and the messages are fixed values; only level
            // two follows the selection.
            get { return (int)ContextConstant.OperationLevelThree.None; }
        }

        /// <summary>
        /// Gets or sets operation level four
        /// </summary>
        public int ContextOperationLevelFour
        {
            get { return (int)ContextConstant.OperationLevelFour.None; }
        }

        /// <summary>
        /// Gets or sets operation screen type
        /// </summary>
        public int ContextScreen
        {
            get { return (int)ContextConstant.Screen.GUI; }
        }

        /// <summary>
        /// Gets or sets operation error
        /// </summary>
        public int ContextError
        {
            get { return (int)ContextConstant.Error.None; }
        }


        /// <summary>
        /// Gets or sets message infomation
        /// </summary>
        public string ExtraMessage
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets or sets error message
        /// </summary>
        public string ErrorMessage
        {
            get { return string.Empty; }
        }
        #endregion

        #region INavigationAware Methods

        /// <summary>
        /// whether can navigate
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this existing view for navigation requests to it
            // instead of creating a new one.
            return true;
        }

        /// <summary>
        /// leave page, do nothing
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// enter page
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Loaded reads these parameters, and UpdateBackupJobNavigationParameters needs the
            // journal to be non-null.
            this.ComplexParamObject = navigationContext.GetNavigationParameters();
            this.navigationJournal = navigationContext.NavigationService.Journal;
        }
        #endregion

        #region Method To Dispose
        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Cleanup()
        {
            // SuppressFinalize stops the finalizer from running once cleanup has been done
            // explicitly.
            this.Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// real dispose method
        /// </summary>
        /// <param name="isCleanup"></param>
        protected virtual void Cleanup(bool isCleanup)
        {
            // The flag makes every call after the first, including one from the finalizer, return
            // at once.
            if (_alreadyDisposed)
            {
                return;
            }

            // Indicate that the instance has been disposed.
            _alreadyDisposed = true;
        }

        /// <summary>
        /// non-deterministic destructor
        /// </summary>
        ~BackupTypeSelectionViewModelEX()
        {
            // The finalizer passes false, so managed state is not cleaned up from this path.
            this.Cleanup(false);
        }

        #endregion

        #region INavigationExtension


        /// <summary>
        /// return true otherwise can't go back 
        /// </summary>
        public bool CanGoBack { get { return true; } set { } }

        /// <summary>
        /// if has task select
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                // Forward is allowed whenever any task is current; the empty setter ignores
                // assigned values.
                if (CurrentTask == null)
                {
                    return false;
                }

                return true;
            }
            set { }
        }
        #endregion
    }
}
