/*
 * A backup-target picker for cloud storage accounts. The dropdown list is rebuilt from
 * CloudManager.Instance.CloudList. Choosing an entry sets CurrentStorage, which swaps the shown
 * image and text and publishes BackupTargetSelectedEvent through the Prism event aggregator. The
 * control also handles OnlineAccountSelectedEvent on the UI thread by reloading the list and
 * selecting the matching account. IsOpen cannot become true while the license limits online
 * storage, and OnClick must pass a license activation before it opens the list. Logging out, once
 * confirmed, deletes that account's backup jobs and restore points, removes the cloud and signs it
 * out.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BIUCore.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System.Collections.ObjectModel;
using BackItUp.Modules.Backup.Event;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Events;
using BIUCore.Cloud;
using BIUCore.Error;
using Utilities.Common;
using Utilities;
using BackItUp.Theme;
using static BIUCore.DataManager;
using BackItUp.NLogger;
using BIUCore.OnlineUploader;
namespace BackItUp.Modules.Backup.Controls.TargetControls
{
    /// <summary>
    /// Interaction logic for OnlineStorageTargetUserControl.xaml
    /// </summary>
    public partial class OnlineStorageTargetUserControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The defaults are static, so they are loaded once for all instances. Both default images
        /// use the same resource key.
        /// </summary>
        private static ImageSource defaultImage = ResourceProvider.LoadImageSource("IMG_CloudDefault");
        private static ImageSource defaultImageOver = ResourceProvider.LoadImageSource("IMG_CloudDefault");
        private static string defaultInfo = ResourceProvider.LoadString("IDS_BACKUP_ONLINE_COPY");
        private ImageSource image = defaultImage;
        private ImageSource imageOver = defaultImageOver;
        private string text = defaultInfo;
        private IEventAggregator EventAggregator { get; set; }
        /// <summary>
        /// A dependency property so XAML can bind to it. The constructor sets it to
        /// JobTarget.Device.
        /// </summary>
        public JobTarget TargetType
        {
            get { return (JobTarget)GetValue(TargetTypeProperty); }
            set { this.SetValue(TargetTypeProperty, value); }
        }
        public static readonly DependencyProperty TargetTypeProperty =
            DependencyProperty.Register("TargetType", typeof(JobTarget), typeof(OnlineStorageTargetUserControl));
       
        public ImageSource Image
        {
            get { return image; }
            set
            {
                image = value;
                this.OnPropertyChanged("Image");
            }
        }
        public ImageSource ImageOver
        {
            get { return imageOver; }
            set
            {
                imageOver = value;
                this.OnPropertyChanged("ImageOver");
            }
        }
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                this.OnPropertyChanged("Text");
            }
        }

        BackupTargetOnlineDeviceInfo currentStorage;
        public BackupTargetOnlineDeviceInfo CurrentStorage
        {
            get { return this.currentStorage; }
            // Every assignment, null included, refreshes the visuals and publishes a selection
            // event with JobTarget.Device.
            set
            {
                this.currentStorage = value;
                this.OnPropertyChanged("CurrentStorage");
               
                // Null, as from OnAddOnlineAccount or an empty account list, restores the default
                // image, hover image and text.
                if (this.currentStorage == null)
                {
                    Image = defaultImage;
                    ImageOver = defaultImageOver;
                    Text = defaultInfo;
                }
                else
                {
                    // The image paths may be relative or absolute, because the URI kind is
                    // RelativeOrAbsolute.
                    Image = new BitmapImage(new Uri(this.currentStorage.ImagePath, UriKind.RelativeOrAbsolute));
                    ImageOver = new BitmapImage(new Uri(this.currentStorage.HoverImagePath, UriKind.RelativeOrAbsolute));
                    Text = this.currentStorage.DisplayDriveName;
                }

                // Publish device selected event

                if (EventAggregator != null)
                {
                    var args = new BackupTargetSelectedEventArgs()
                    {
                        JobTarget = JobTarget.Device,
                        BackupTargetDeviceInfo = this.currentStorage
                    };

                    EventAggregator.GetEvent<BackupTargetSelectedEvent>().Publish(args);
                }
            }
        }
        /// <summary>
        /// LoadOnlineAccounts clears and refills this same instance, so bindings to the collection
        /// stay attached.
        /// </summary>
        ObservableCollection<BackupTargetOnlineDeviceInfo> onlineStorages = new ObservableCollection<BackupTargetOnlineDeviceInfo>();

        public ObservableCollection<BackupTargetOnlineDeviceInfo> OnlineStorages
        {
            get { return onlineStorages; }
            set
            {
                this.onlineStorages = value;
                this.OnPropertyChanged("OnlineStorages");
            }
        }

        private bool isCanAddOnlineAccount = true;
        public bool IsCanAddOnlineAccount
        {
            get
            {
                return this.isCanAddOnlineAccount;
            }
            set
            {
                this.isCanAddOnlineAccount = value;
                this.OnPropertyChanged("IsCanAddOnlineAccount");
            }
        }

        public ICommand ClickCommand { get; private set; }
        public ICommand DeviceSelectedCommand { get; private set; }
        public ICommand AddOnlineAccountCommand { get; private set; }
        public ICommand LogoutCommand { get; private set; }

        bool isOpen = false;
        public bool IsOpen
        {
            get { return this.isOpen; }
            set
            {
                // While licensing is limited, any request to open is stored as false. Changing
                // IsLicenseLimited later does not re-evaluate isOpen.
                if (this.IsLicenseLimited)
                {
                    this.isOpen = false;
                }
                else
                {
                    this.isOpen = value;
                }
                
                this.OnPropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// Starts as true so the dropdown cannot open before the constructor reads the license
        /// state.
        /// </summary>
        bool isLicenseLimited = true;
        public bool IsLicenseLimited
        {
            get{ return this.isLicenseLimited; }
            set
            {
                this.isLicenseLimited = value;
                this.OnPropertyChanged("IsLicenseLimited");
            }
        }

        public OnlineStorageTargetUserControl()
        {
            InitializeComponent();
            // The aggregator is resolved from the service locator. Selection events are published
            // only when it is not null.
            EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>(); ;
            if (EventAggregator != null)
            {
                // Subscribes on the UI thread because the handler rebuilds a bound collection and
                // sets bound properties.
                EventAggregator.GetEvent<OnlineAccountSelectedEvent>().Subscribe(OnOnlineAccountSelected, ThreadOption.UIThread); 
            }

            this.ClickCommand = new DelegateCommand(this.OnClick);
            this.DeviceSelectedCommand = new DelegateCommand<BackupTargetOnlineDeviceInfo>(this.OnDeviceSelected);
            this.LogoutCommand = new DelegateCommand<BackupTargetOnlineDeviceInfo>(this.OnLogout);
            this.AddOnlineAccountCommand = new DelegateCommand(this.OnAddOnlineAccount);
            this.TargetType = JobTarget.Device;
            this.DataContext = this;
            // Limited is the inverse of whether the license enables the online storage feature.
            this.IsLicenseLimited = !BackItUp.Infrastructure.EllemexAPIWrapper.EllemexLicenseManager.Instance.IsEnabledForOnlineStorageFeature();
           
        }

        /// <summary>
        /// Runs when the control is finalized and removes the subscription made in the constructor.
        /// </summary>
        ~OnlineStorageTargetUserControl()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<OnlineAccountSelectedEvent>().Unsubscribe(OnOnlineAccountSelected);
            }
        }

        private void OnOnlineAccountSelected(OnlineAccountSelectedEventArgs obj)
        {
            if (obj == null)
            {
                return;
            }

            // Reloads first so that an account that was just added is in the list before matching.
            this.LoadOnlineAccounts();
            if (this.OnlineStorages.Count > 0)
            {
                var cloud = this.OnlineStorages.FirstOrDefault(storage => (storage.OnlineTarget == obj.OnlineTarget) && (string.Compare(storage.Text, obj.Email, true) == 0));
                if (cloud == null)
                {
                    cloud = this.OnlineStorages.FirstOrDefault();
                }

                this.CurrentStorage = cloud;
                return;
            }

            // With no accounts at all, the selection becomes null, so the defaults are shown and a
            // null target is published.
            this.CurrentStorage = null;

        }

        private void OnAddOnlineAccount()
        {
            // Clears the selection, which publishes a null target, and closes the dropdown.
            this.CurrentStorage = null;
            this.IsOpen = false;
        }

        private void OnDeviceSelected(BackupTargetOnlineDeviceInfo deviceInfo)
        {
            // A null parameter is ignored and the dropdown stays open.
            if (deviceInfo == null)
            {
                return;
            }

            this.CurrentStorage = deviceInfo;
            this.IsOpen = false;
        }

        private void OnLogout(BackupTargetOnlineDeviceInfo deviceInfo)
        {
            // The logout cannot proceed without a cloud entity, because it supplies the email, the
            // removal and the sign-out.
            if ((deviceInfo == null) || (deviceInfo.CloudEntity == null))
            {
                return;
            }

            string title = "Ellemex BackItUp";
            string message = ResourceProvider.LoadString("IDS_ONLINESTORAGE_LOGOUT_ALERT");
            string yesText = ResourceProvider.LoadString("IDS_YES");
            string noText = ResourceProvider.LoadString("IDS_NO");
            bool? confirmed = TaskDialogHelper.ShowTaskDialog(title, message, yesText, noText, null);
            // The dialog result is nullable. Anything but an explicit true, including a dismissed
            // dialog, cancels the logout.
            if (confirmed != true)
            {
                return;
            }

            //delete relevate online jobs
            this.DeleteAllOnlineJobs(deviceInfo.OnlineTarget, deviceInfo.CloudEntity.GetEmail());

            //remove from account list
            CloudManager.Instance.RemoveCloud((IMyCloud)deviceInfo.CloudEntity);

            // If the logged-out account is the current one, the visuals are reset directly instead
            // of through CurrentStorage. No selection event is published, and the CurrentStorage
            // value is kept.
            if (CurrentStorage != null)
            {
                if (CloudHelper.IsSimilarCloudAccount(new CloudHelper.CloudAccountComparedEntity { Email = CurrentStorage.Text, OnlineTarget = CurrentStorage.OnlineTarget }, new CloudHelper.CloudAccountComparedEntity { Email = deviceInfo.Text, OnlineTarget = deviceInfo.OnlineTarget }))
                {
                    this.Image = defaultImage;
                    this.ImageOver = defaultImageOver;
                    this.Text = defaultInfo;
                    this.OnlineStorages.Clear();

                } 
            }

            // Sign-out runs last, after the jobs have been deleted and the cloud removed from the
            // manager.
            deviceInfo.CloudEntity.SignOut();
        }
        /// <summary>
        /// Delete all Online jobs which is same with specific online target
        /// </summary>
        private void DeleteAllOnlineJobs(OnlineTarget target, string email)
        {
            // Only Device jobs whose online target and option email equal the given values are
            // affected.
            if (UIJobManagerInstance.BackupJobList != null)
            {
                // Iterates a copy so jobs can be deleted from the underlying list during the loop.
                foreach (BackupJob job in UIJobManagerInstance.BackupJobList.ToList())
                {
                    // This email comparison is case-sensitive, unlike the case-insensitive match
                    // in OnOnlineAccountSelected.
                    if ((job.JobTarget == JobTarget.Device) && (job.ExtendJobTarget.OnlineTarget == target) && (string.Compare(email, job.Option.OnlineUserEmail) == 0))
                    {
                        ErrorCode err = UIJobManagerInstance.DeleteBackupJob(job);
                        // Restore points are deleted only after the job itself was deleted
                        // successfully. Every matching job is logged with its error code.
                        if (err == ErrorCode.Succeeded)
                        {
                            RestorePointManager.DeleteAllRestorePoint(job);
                        }
                        
                        LogHelper.UILogger.InfoFormat("========DeleteBackupJob:{0}, ErrorCode={1}",job, err);
                    }
                }
            }
        }

        private void OnClick()
        {
            // The dropdown opens only if this license limitation activates. On failure the method
            // returns with IsOpen unchanged.
            bool activationResult = BackItUp.Infrastructure.EllemexAPIWrapper.EllemexLicenseManager.Instance.ActivateLicenseLimitation(Ellemex.License.LicenseLimitationId.NI_OnlineService_OnlineActionsLimit);
            LogHelper.UILogger.DebugFormat("Activation result: {0}", activationResult.ToString());

            //No License!!
            if (!activationResult)
            {
                return;
            }

            LoadOnlineAccounts();
            var googledrive = this.OnlineStorages.FirstOrDefault(drive => drive.OnlineTarget == OnlineTarget.GoogleDrive);
            var skydrive = this.OnlineStorages.FirstOrDefault(drive => drive.OnlineTarget == OnlineTarget.Skydrive);
            // Adding another account is blocked only when both a GoogleDrive and a Skydrive
            // account exist. With either one missing, the option stays available.
            if ((googledrive != null) && (skydrive != null))
            {
                this.IsCanAddOnlineAccount = false;
            }
            else
            {
                this.IsCanAddOnlineAccount = true;
            }

            // The IsOpen setter still forces false if the license is limited.
            this.IsOpen = true;
        }

        private void LoadOnlineAccounts()
        {
            // The list is rebuilt from scratch on each call. Null clouds and accounts for which
            // Create returns null are left out.
            this.OnlineStorages.Clear();
            foreach (IMyCloud cloud in CloudManager.Instance.CloudList)
            {
                if (cloud != null)
                {
                    BackupTargetOnlineDeviceInfo deviceInfo = BackupTargetOnlineDeviceInfo.Create(cloud);
                   
                    if (deviceInfo != null)
                    {
                        this.OnlineStorages.Add(deviceInfo);
                    }
                }
            }

            // Also notifies on the property itself, in addition to the collection's own change
            // events, so bindings on OnlineStorages refresh.
            this.OnPropertyChanged("OnlineStorages");
        }

        #region INotifyPropertyChanged members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
