/*
 * Backs a wizard step where the user picks one backup job type from three choices: snapshot, copy
 * or sync. The constructor builds these choices from resource strings and images, then runs the
 * check command on the snapshot entry so that it starts selected. OnCheckCategory keeps at most
 * one entry checked and copies it into CurrentTask, whose setter also refreshes CanGoForward. The
 * forward command picks the next view from the chosen type through ViewController, and the back
 * command returns to the home view. Loaded publishes this instance through the event aggregator.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Modules.Backup.Model;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Utilities.Common;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import instead of reusing a single one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BackupTypeSelectionViewModel : ViewModelBase, IViewInfo, INavigationAware, ICleanup, INavigationExtension   
    {
        #region Properties

        /// <summary>
        /// Replaced with the region's journal each time this view is navigated to.
        /// </summary>
        private IRegionNavigationJournal navigationJournal;

        [Import]
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Not imported by MEF; the constructor assigns it after rejecting null.
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        private JobTask currentTask;
        /// <summary>
        /// Null means no type is selected; the forward command and CanGoForward both depend on
        /// this.
        /// </summary>
        public JobTask CurrentTask
        {
            get
            {
                return currentTask;
            }

            set
            {
                // CanGoForward is computed from this field and has no notifying setter of its own,
                // so it is raised here or bound controls would keep a stale enabled state.
                currentTask = value;
                this.RaisePropertyChanged("CurrentTask");
                this.RaisePropertyChanged("CanGoForward");
            }
        }

        private ObservableCollection<JobTask> types;
        public ObservableCollection<JobTask> Types
        {
            get
            {
                return types;
            }

            set
            {
                types = value;
                this.RaisePropertyChanged("Types");
            }
        }
        #endregion

        #region Commands
        public ICommand CheckCategoryCommand { get; private set; }

        public ICommand GoBackCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }
        #endregion


        [ImportingConstructor]
        public BackupTypeSelectionViewModel(IEventAggregator eventAggregator)
        {
            // Each entry uses the same image for its checked and hover states, and every entry
            // starts unchecked.
            Types = new ObservableCollection<JobTask>()
            {
                new JobTask()
                {
                    Type = JobTask.JobTaskType.Snapshot,
                    IsChecked =false,
                    Name =ResourceProvider.LoadString("IDS_BACKUP_SNAPSHOT_SUBJECT"),
                    ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_SELECTED"),
                    Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_NORMAL"),
                    ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSNAPSHOT_SELECTED"),
                    Introduction =ResourceProvider.LoadString("IDS_BACKUP_SNAPSHOT_INTRODUCTION"),
                    Descriptions = new System.Collections.Generic.List<string>(){ResourceProvider.LoadString("IDS_BACKUP_SNAPSHOT_DESCRIPTION1")}
                },
                new JobTask()
                {
                    Type = JobTask.JobTaskType.Copy,
                    IsChecked =false,
                    Name =ResourceProvider.LoadString("IDS_BACKUP_COPY_SUBJECT"),
                    ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_SELECTED"),
                    Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_NORMAL"),
                    ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDCOPY_SELECTED"),
                    Introduction =ResourceProvider.LoadString("IDS_BACKUP_COPY_INTRODUCTION"),
                      Descriptions = new System.Collections.Generic.List<string>(){ResourceProvider.LoadString("IDS_BACKUP_COPY_DESCRIPTION1")}
                },
                new JobTask()
                {
                    Type = JobTask.JobTaskType.Sync,
                    IsChecked =false,
                    Name =ResourceProvider.LoadString("IDS_BACKUP_SYNC_SUBJECT"),
                    ImageChecked = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_SELECTED"),
                    Image = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_NORMAL"),
                    ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_ADDSYNC_SELECTED"),
                    Introduction =ResourceProvider.LoadString("IDS_BACKUP_SYNC_INTRODUCTION"),
                     Descriptions = new System.Collections.Generic.List<string>(){ResourceProvider.LoadString("IDS_BACKUP_SYNC_DESCRIPTION1")}
                },
             }; 

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }
            this.EventAggregator = eventAggregator;

            // All three commands use the same CanExcute predicate.
            this.CheckCategoryCommand = new DelegateCommand<JobTask>(this.OnCheckCategory, this.CanExcute);
            this.GoBackCommand = new DelegateCommand<object>(this.OnGoBack, this.CanExcute);
            this.GoForwardCommand = new DelegateCommand<object>(this.OnGoForward, this.CanExcute);

            // Because every entry starts unchecked, toggling the snapshot entry checks it, so
            // CurrentTask is Snapshot and CanGoForward is true before the view first shows. If no
            // Snapshot entry existed, FirstOrDefault would return null, OnCheckCategory would
            // return at once, and CurrentTask would stay null.
            var snapshotTask = this.Types.FirstOrDefault(task => task.Type == JobTask.JobTaskType.Snapshot);
            CheckCategoryCommand.Execute(snapshotTask);
        }

        public override void Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Loaded(sender, e);
            // Announces this instance to subscribers of CurrentViewUpdatedEvent each time the view
            // loads.
            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);
        }

        public override void Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
        }

        /// <summary>
        /// Clicking an entry toggles it and clears all the others. For example, with Snapshot
        /// checked, clicking Copy leaves only Copy checked and sets CurrentTask to Copy. Clicking
        /// Snapshot again instead unchecks it, which leaves every entry unchecked and CurrentTask
        /// null.
        /// </summary>
        void OnCheckCategory(JobTask jobTask)
        {
            if (jobTask == null)
            {
                return;
            }

            foreach (var task in this.Types)
            {
                if (jobTask == task)
                {
                    task.IsChecked = !task.IsChecked;
                }
                else
                {
                    task.IsChecked = false;
                }
            }

            // At most one entry can be checked after the loop, so the first checked entry is the
            // selection, or null when none is checked.
            var checkedTask = this.Types.FirstOrDefault(i => i.IsChecked);
           

            this.CurrentTask = checkedTask;
        }

        void OnGoForward(object obj)
        {
            // With nothing selected, going forward does nothing.
            if (this.CurrentTask == null)
            {
                return;
            }

            // Snapshot and Copy open the same sources view and differ only in the boolean flag,
            // which is true for snapshot. Sync opens the folder selection view instead.
            switch(CurrentTask.Type)
            {
                case JobTask.JobTaskType.Online:
                    {
                        ViewController.Instance.GotoBackupOnlineStorageSelectionView(null, BIUCore.Models.OnlineTarget.IDrive);
                        break;
                    }
                case JobTask.JobTaskType.Snapshot:
                    {
                        ViewController.Instance.GotoBackupSourcesView(null, true);
                        break;
                    }
                case JobTask.JobTaskType.Copy:
                     {
                         ViewController.Instance.GotoBackupSourcesView(null, false);
                         break;
                     }
                case JobTask.JobTaskType.Sync:
                     {
                         ViewController.Instance.GotoSyncFolderSelectView(null);
                         break;
                     }
                     case JobTask.JobTaskType.Mobile:
                     {
                         break;
                     }
            }

        }

        void OnGoBack(object obj)
        {
            ViewController.Instance.GotoHomeView(null);
        }

        /// <summary>
        /// A fixed identifier, while the description is loaded from resources on each read.
        /// </summary>
        public string ViewName { get { return "BackupTypeSelectionView"; } }

        public string ViewDescripton { get { return ResourceProvider.LoadString("IDS_BACKUP_PICKTASK"); } }

        public System.Windows.Media.ImageSource Icon { get { return null; } }



        #region Navigitaion

        /// <summary>
        /// Returning true lets Prism reuse this existing instance for every navigation request to
        /// this view.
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
            // Read from each incoming navigation context, so it always reflects the latest
            // navigation.
            this.navigationJournal = navigationContext.NavigationService.Journal;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Sets the disposed flag through Cleanup(true) and suppresses the finalizer so that
        /// Cleanup(false) does not run later.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Cleanup(bool isCleanup)
        {
            // Makes repeated calls a no-op; setting this flag is the only work cleanup does.
            if (this._alreadyDisposed)
            {
                return;
            }

            this._alreadyDisposed = true;
        }

        ~BackupTypeSelectionViewModel()
        {
            Cleanup(false);
        }

        private bool _alreadyDisposed;
        #endregion


        /// <summary>
        /// Going back is always allowed, and assignments are ignored.
        /// </summary>
        public bool CanGoBack
        {
            get { return true; }
            set { ; }
        }

        /// <summary>
        /// Derived from CurrentTask: it is true exactly when a type is selected. Assignments are
        /// ignored, so it changes only when CurrentTask changes.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                if (this.CurrentTask == null)
                {
                    return false;
                }

                return true;
            }
            set{}
        }
    }
}
