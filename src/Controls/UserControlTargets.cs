/*
 * Presents backup and restore target choices as a row of buttons (hard disks, optical discs,
 * network, removable devices, cloud). Each button loads a fresh device list into an observable
 * collection, then either selects the single enabled entry directly or opens a shared drop-down
 * popup listing them. Every selection goes through SetTheSelectedData, which records path, size,
 * sectors and disk number, sets JobTargetType (which marks the matching button as default) and
 * raises one of three bubbling routed events for the host. Network targets combine mapped drives
 * with shares reported by a UPnP scan, and cloud notifications are marshalled onto the UI thread.
 * A separate restore path lists partitions with the original drive first and too-small or system
 * partitions pushed to the end, disabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using Utilities.Common;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using System.ComponentModel;
using System.Runtime.InteropServices;
using BackItUp.Infrastructure.Navigation;
using BackItUp.Infrastructure.UPnP;
using System.IO;
using System.Security.Permissions;
using BackItUp.NLogger;
using Microsoft.Win32;
using Microsoft.Practices.ServiceLocation;
using BackItUp.Infrastructure.Helper;
using System.Windows.Threading;
using BIUCore.Cloud;
using BIUCore.Models;
using System.IO.Compression;
using NBEngine;
using BIUCore.Native;
using BackItUp.Infrastructure;
using System.Windows.Automation;

namespace BackItUp.Modules.Backup.Controls
{
    /// <summary>
    /// Interaction logic for UserControlTargets.xaml
    /// </summary>
    public partial class UserControlTargets : UserControl, IDisposable, INotifyPropertyChanged
    {
        
        #region Data

        #region Public properties

        // Count of targets' buttons
        int itmesCount = 4;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged;
        /// SetNavigationParam sets it to 4 when the optical button is visible and to 3 when it is
        /// collapsed.
        /// </summary>
        public int ItmesCount 
        {
            get { return itmesCount; }
            set
            {
                itmesCount = value;
                OnPropertyChanged("ItmesCount");
            }
        }

        //Folder target file path
        private string selectedTargetPath = String.Empty;

        // an ObservableCollection for the list Fixed and Removeable drives
        ObservableCollection<DeviceInfo> _collectionFixedAndRemoveableDrives = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// Returns _collectionFixedDrives, which LoadHardDisksInfo clears and refills in place, so
        /// a binding to it keeps observing the same instance across reloads.
        /// </summary>
        public ObservableCollection<DeviceInfo> FixedDriveList
        {
            get { return _collectionFixedDrives; }
        }
        
        // an ObservableCollection for the list of Harddisks
        ObservableCollection<DeviceInfo> _collectionFixedDrives = new ObservableCollection<DeviceInfo>();
        // an ObservableCollection for the list of Network share
        ObservableCollection<DeviceInfo> _collectionNetworkDrives = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// Filled by LoadNetworkDrivesInfo with mapped drives, then appended to by UPnP discoveries
        /// while a scan runs; a disabled entry is added only if the scan finishes with the list
        /// still empty.
        /// </summary>
        public ObservableCollection<DeviceInfo> NetworkDriveList
        {
            get { return _collectionNetworkDrives; }
        }

        // an ObservableCollection for the list of UPnP device
        ObservableCollection<DeviceInfo> _collectionUPnPDevices = new ObservableCollection<DeviceInfo>();
        // an ObservableCollection for the list of OnlineStorage
        ObservableCollection<DeviceInfo> _collectionOnlineStorage = new ObservableCollection<DeviceInfo>();
        public ObservableCollection<DeviceInfo> OnlineStorageList
        {
            get { return _collectionOnlineStorage; }
        }

        // an ObservableCollection for the list of Removeable Devices
        ObservableCollection<DeviceInfo> _collectionRemoveableDrives = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// After LoadHardDisksInfo this is never empty: a disabled "no connected device" entry is
        /// added when no removable drive was found or loading failed.
        /// </summary>
        public ObservableCollection<DeviceInfo> RemoveableDriveList
        {
            get { return _collectionRemoveableDrives; }
        }

        // an ObservableCollection for the list of Optical Drives
        ObservableCollection<SCSIDeviceInfo> _collectionOpticalDrives = new ObservableCollection<SCSIDeviceInfo>();
        /// <summary>
        /// Holds one enabled entry per device reported by ODDBackupMethods.GetDevices, or a single
        /// disabled entry when the reported count is zero or less.
        /// </summary>
        public ObservableCollection<SCSIDeviceInfo> OpticalDriveList
        {
            get { return _collectionOpticalDrives; }
        }

        // an ObservableCollection for the list of CloudAccounts
        ObservableCollection<DeviceInfo> _collectionCloudAccounts = new ObservableCollection<DeviceInfo>();
        public ObservableCollection<DeviceInfo> CloudAccountList
        {
            get { return _collectionCloudAccounts; }
        }

        // an Collection that contain the SelectedDrives
        public Collection<String> SelectedDrives
        {
            // Write-only from outside; DisableSelectedSourceDrive reads it while hard disks and
            // removable drives are loaded, so it must be assigned before a load for its entries to
            // be disabled in that load.
            private get;
            set;
        }

        bool _isUPnPScanRunning;
        /// <summary>
        /// Set true by StartUPnPScanning and false by the scan-finish handler; raises
        /// PropertyChanged on every assignment.
        /// </summary>
        public bool IsUPnPScanRunning
        {
            get { return _isUPnPScanRunning; }
            set 
            { 
                _isUPnPScanRunning = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsUPnPScanRunning"));
                }
            }
        }

        // Original target path, which use for display target path when restore
        public static readonly DependencyProperty OriginalTargetProperty = DependencyProperty.Register(
                "OriginalTarget", typeof(string), typeof(UserControlTargets), new UIPropertyMetadata(" ", null));
        /// <summary>
        /// LoadRestoreTarget compares this with each candidate's Text and RootDirectory to find the
        /// original drive; the registered default is a single space, which equals neither field of
        /// the entries LoadHardDisksInfo builds.
        /// </summary>
        public string OriginalTarget
        {
            get
            {
                return (string)GetValue(OriginalTargetProperty);
            }
            set
            {
                SetValue(OriginalTargetProperty, value);
            }
        }

        /// <summary>
        /// Read-only; SetTheSelectedData and the cloud button write the backing field directly and
        /// raise no change notification, so hosts read it when one of the target routed events
        /// arrives.
        /// </summary>
        public string SelectedTargetPath
        {
            get { return selectedTargetPath; }
        }

        /// <summary>
        /// For drives this is the volume's TotalSize; for the cloud it is the subscription's total
        /// minus used space, and it is left unchanged when the subscription or its total is absent.
        /// </summary>
        public Int64 SelectedTargetSize
        {
            get { return _selectedTargetSize; }
            set { _selectedTargetSize = value; }
        }

        Int64 _selectedTargetSize;

        /// <summary>
        /// Copied from the selected DeviceInfo together with the path and size; cloud and null
        /// selections leave these three properties at the last drive's values.
        /// </summary>
        public Int64 SelectedTargetStartSector
        {
            get; set;
        }

        public Int64 SelectedTargetEndSector
        {
            get; set;
        }

        public string SelectedTargetDiskNumber
        {
            get; set;
        }

        // recording whether Optical device is selected
        public static readonly DependencyProperty IsOpticalDriveSelectedProperty = DependencyProperty.Register(
                "IsOpticalDriveSelected", typeof(bool), typeof(UserControlTargets));
        /// <summary>
        /// SetValue and PropertyChanged are both skipped when the new value equals the current one;
        /// the dependency property defaults to false since no metadata is registered.
        /// </summary>
        public bool IsOpticalDriveSelected
        {
            get
            {
                return (bool)GetValue(IsOpticalDriveSelectedProperty);
            }
            set
            {
                if (this.IsOpticalDriveSelected != value)
                {
                    SetValue(IsOpticalDriveSelectedProperty, value);
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsOpticalDriveSelected"));
                    }
                }
            }
        }

        JobTarget jobTargetType = JobTarget.Null;
        /// <summary>
        /// Assigning also calls SelectItem, so the button matching the new target becomes the
        /// default button and all others lose that flag; JobTarget.Null leaves no button as
        /// default.
        /// </summary>
        public JobTarget JobTargetType
        {
            get { return jobTargetType; }
            set
            {
                this.jobTargetType = value;

                SelectItem(value);
            }
        }

        DeviceInfo _selectedDeviceInfoForRestoreTargetPage;
        /// <summary>
        /// Updated only when an enabled drive is selected, so a cloud or null selection leaves the
        /// previously chosen drive here.
        /// </summary>
        public DeviceInfo SelectedDeviceInfoForRestoreDriveTargetPage
        {
            get
            {
                return _selectedDeviceInfoForRestoreTargetPage;
            }
            set
            {
                _selectedDeviceInfoForRestoreTargetPage = value;
            }
        }

        /// <summary>
        /// Kept from SetNavigationParam; its TempJob's IsCopyBackup flag decides whether the
        /// optical button is offered.
        /// </summary>
        private BackupNaviInfo naviInfo;

        #endregion Properties

        #region Event
        /// <summary>
        /// Raised when an optical drive is chosen; all three target events bubble, so an ancestor
        /// can handle them without a direct reference to this control.
        /// </summary>
        public static readonly RoutedEvent TargetOpticalDeviceEvent = EventManager.RegisterRoutedEvent("TargetOpticalDeviceItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControlTargets));
        public event RoutedEventHandler TargetOpticalDeviceItem
        {
            add { AddHandler(TargetOpticalDeviceEvent, value); }
            remove { RemoveHandler(TargetOpticalDeviceEvent, value); }
        }
        /// <summary>
        /// Raised for fixed, removable and network selections, for drive types outside those three,
        /// and when the selection is cleared with a null device.
        /// </summary>
        public static readonly RoutedEvent TargetPathEvent = EventManager.RegisterRoutedEvent("TargetPathItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControlTargets));
        public event RoutedEventHandler TargetPathItemChanged
        {
            add { AddHandler(TargetPathEvent, value); }
            remove { RemoveHandler(TargetPathEvent, value); }
        }

        /// <summary>
        /// Raised for cloud selections, both when the user is signed in and when the cloud button
        /// sends the user to the sign-in view.
        /// </summary>
        public static readonly RoutedEvent TargetCloudPathEvent = EventManager.RegisterRoutedEvent("TargetCloudPathItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControlTargets));
        public event RoutedEventHandler TargetCloudPathItemChanged
        {
            add { AddHandler(TargetCloudPathEvent, value); }
            remove { RemoveHandler(TargetCloudPathEvent, value); }
        }

        /// <summary>
        /// False only for the Home variant; every other variant starts with the network feature
        /// enabled.
        /// </summary>
        private bool isNetworkProFeature = (Utilities.Common.Utility.GetVariantType() == Utilities.Common.Utility.VariantType.Home) ? false : true;
        public bool IsNetworkProFeature
        {
            get
            {
                return isNetworkProFeature;
            }
            set
            {
                isNetworkProFeature = value;
                this.OnPropertyChanged("IsNetworkProFeature");
            }
        }

        private bool isCloudAccountChanged = false;

        /// <summary>
        /// Set true by OnCloudNotify on the UI thread; the Loaded handler re-raises its change
        /// notification without altering the value.
        /// </summary>
        public bool IsCloudAccountChanged
        {
            get
            {
                return isCloudAccountChanged;
            }
            set
            {
                this.isCloudAccountChanged = value;
                this.OnPropertyChanged("IsCloudAccountChanged");
            }
        }

        #endregion Event
        #endregion Data

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlTargets"/> class.
        /// </summary>
        public  UserControlTargets()
        {
            InitializeComponent();
            
            // Binds the pro image to the control itself, so its bindings resolve against this
            // control's properties.
            this.proImage.DataContext = this;
            this.SelectedTargetSize = 0;
            this.SelectedTargetStartSector = 0;
            this.SelectedTargetEndSector = 0;
            // Optical devices are enumerated already at construction, so OpticalDriveList has
            // content before the optical button is first clicked.
            LoadToolTips();            
            LoadOpticalDiscsInfo();
        }

        ~UserControlTargets() {}

        /// <summary>
        /// The optical-disc button appears only when the license allows optical UI and the job is
        /// not a copy backup; a license exception is logged and treated as not allowed. Example:
        /// license allows and IsCopyBackup is true, so ItmesCount becomes 3 and the button is
        /// collapsed.
        /// </summary>
        public void SetNavigationParam(BackupNaviInfo naviInfo)
        {
            this.naviInfo = naviInfo;
            bool optVisibilityForODD = true;
            try
            {
                optVisibilityForODD = EllemexLicenseManager.Instance.IsVisibilityForODDUI();
            }
            catch (EllemexLicenseUIException ex)
            {
                optVisibilityForODD = false;
                NLogger.LogHelper.UILogger.Debug("GetBackupToODDLimitationState exception", ex);

            }

            if (optVisibilityForODD)
            {
                if (null != this.naviInfo &&  this.naviInfo.TempJob.ExtendJobTarget.IsCopyBackup)
                {
                    ItmesCount = 3;
                    this.buttonOpticalDrives.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ItmesCount = 4;
                    this.buttonOpticalDrives.Visibility = Visibility.Visible;
                }
            }
            else
            {
                ItmesCount = 3;
                this.buttonOpticalDrives.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the Notify event of the cloud instance.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="BIUCore.Cloud.CloudNotifyEventArgs"/> instance containing the event data.</param>
        void OnCloudNotify(object sender, CloudNotifyEventArgs e)
        {
            // Without an application there is no dispatcher to marshal onto, so the notification
            // is dropped.
            if (Application.Current == null)
            {
                return;
            }

            // We are NOT in the UI thread. We call ourself from the UI thread, via the UI dispatcher
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // BeginInvoke queues this same handler with the same arguments and returns at
                // once; the queued call passes CheckAccess and reaches the assignment.
                Application.Current.Dispatcher.BeginInvoke(new Action<object, CloudNotifyEventArgs>(this.OnCloudNotify), sender, e);
                return;
            }
            IsCloudAccountChanged = true;
        }

        #region Restore target drive method

        /// <summary>
        /// Load restore target  drive info  (fixeddriver and removeable) harddisk
        /// </summary>
        private void LoadRestoreTarget()
        {
            // Rebuilds the restore list from scratch: hard disks are re-enumerated, then fixed
            // drives are added first and removable ones after, each group sorted by root
            // directory.
            _collectionFixedAndRemoveableDrives.Clear();
            LoadHardDisksInfo();
            foreach (DeviceInfo driveInfo in FixedDriveList.OrderBy(o => o.RootDirectory))
            {
                // Storage-pool and dynamic volumes are never offered; GPT volumes only when GPT is
                // supported on this machine.
                if (!driveInfo.IsStoragePool && !driveInfo.IsDynamic)
                {
                    if (!driveInfo.IsGPT || Utilities.Common.Utility.IsGPTSupported())
                    {
                        _collectionFixedAndRemoveableDrives.Add(driveInfo);
                    }
                }
            }

            
            // Same filter as for fixed drives, so the combined list keeps every fixed drive ahead
            // of every removable one.
            foreach (DeviceInfo driveInfo in _collectionRemoveableDrives.OrderBy(o => o.RootDirectory))
            {
                if (!driveInfo.IsStoragePool && !driveInfo.IsDynamic)
                {
                    if (!driveInfo.IsGPT || Utilities.Common.Utility.IsGPTSupported())
                    {
                        _collectionFixedAndRemoveableDrives.Add(driveInfo);
                    }
                }
            }
            // Only this restore path sets partitionItemsControl's items; the backup buttons fill
            // listBoxPopup instead.
            this.partitionItemsControl.ItemsSource = _collectionFixedAndRemoveableDrives;

            DeviceInfo originalDeviceInfo = null;
            // The first entry whose Text or RootDirectory equals OriginalTarget is checked,
            // labelled as the original drive, moved to index 0 and selected; later matches are
            // skipped by the break.
            if (OriginalTarget != null)
            {
                for (int i = 0; i < _collectionFixedAndRemoveableDrives.Count; i++)
                {
                    DeviceInfo deviceInfo = _collectionFixedAndRemoveableDrives[i];
                    if (OriginalTarget == deviceInfo.Text || OriginalTarget == deviceInfo.RootDirectory)
                    {
                        originalDeviceInfo = deviceInfo;
                        originalDeviceInfo.IsChecked = true;
                        originalDeviceInfo.DescriptionForRestore = ResourceProvider.LoadString("IDS_THE_DRIVE_IS_ORIGINAL_ONE");
                        int n = _collectionFixedAndRemoveableDrives.IndexOf(originalDeviceInfo);
                        _collectionFixedAndRemoveableDrives.Move(n, 0);
                        // Selecting here sets path, size and sectors and raises TargetPathEvent
                        // before the size and system-partition disabling below runs.
                        this.SetTheSelectedData(originalDeviceInfo);
                        break;
                    }
                }
            }

            // When the original drive is listed, any drive whose TotalSize is smaller than its is
            // disabled, labelled as lacking space, and moved to the end. Disabled entries stay
            // listed but are ignored by SetTheSelectedData.
            var disabledDeviceInfoList = _collectionFixedAndRemoveableDrives.Where(o => originalDeviceInfo != null && o.TotalSize < originalDeviceInfo.TotalSize);
            // count is taken once; Move never changes the list length, so count - 1 stays the last
            // index for every move below.
            int count = _collectionFixedAndRemoveableDrives.Count;
            // The Where query is lazy and closes over originalDeviceInfo; ToList snapshots the
            // matches before any Move reorders the collection. Moving each in snapshot order to
            // the end keeps their relative order: with A (original, 100 GB), B (50 GB), C (500
            // GB), D (20 GB) the result is A, C, B, D.
            if (disabledDeviceInfoList.Count() > 0)
            {
                foreach (DeviceInfo disabledItem in disabledDeviceInfoList.ToList())
                {
                    int deviceIndex = _collectionFixedAndRemoveableDrives.IndexOf(disabledItem);
                    {
                        disabledItem.DescriptionForRestore = ResourceProvider.LoadString("IDS_DRIVE_NOT_ENOUGH_SPACE");
                        disabledItem.IsEnabled = false;
                        _collectionFixedAndRemoveableDrives.Move(deviceIndex, count - 1);
                    }
                }
            }

            // The first system partition found is disabled and moved after all other entries,
            // including those just disabled for size.
            DeviceInfo systemPartitionInfo = _collectionFixedAndRemoveableDrives.FirstOrDefault(o => o.IsSystemPartition == true);
            if (systemPartitionInfo != null)
            {
                int n = _collectionFixedAndRemoveableDrives.IndexOf(systemPartitionInfo);
                systemPartitionInfo.DescriptionForRestore = ResourceProvider.LoadString("IDS_CANNOT_RESTORE_TO_SYSTEM");
                systemPartitionInfo.IsEnabled = false;
                _collectionFixedAndRemoveableDrives.Move(n, count - 1);
            }

        }
        #endregion

        #region Backup target drive method

        /// <summary>
        /// Adds a placeholder entry when no network drive is connected.
        /// </summary>
        private void showNoNetworkConnected()
        {
            try
            {
                // The entry is disabled, so SetTheSelectedData ignores it if it is clicked; any
                // failure while building or adding it is only logged.
                DeviceInfo NoNetworkInfo = null;
                string displayText = ResourceProvider.LoadString("IDS_NO_CONNECTED_NETWORK");

                String strFreeSpace = "";
                string driveFormat = "";
                Int64 totalFreeSpace = 0;
                Int64 totalSize = 0;
                NoNetworkInfo = new DeviceInfo
                {
                    Text = displayText,
                    RootDirectory = "",
                    Type = DriveType.Network,
                    IsEnabled = false,
                    DriveFormat = driveFormat,
                    TotalFreeSpace = totalFreeSpace,
                    TotalSize = totalSize,
                    VolumeLabel = "",
                    ImagePath = @"\Resources\Images\FileBackup\SmallimageNetWorksNormal.png",
                    HoverImagePath = @"\Resources\Images\FileBackup\SmallimageNetWorksSelected.png",
                    FreeSpace = strFreeSpace
                };

                _collectionNetworkDrives.Add(NoNetworkInfo);

            }
            catch (Exception e)
            {
                LogHelper.UILogger.Error("showNoNetworkConnected", e);
            }

        }

        /// <summary>
        /// Each tooltip is created from a resource key, so its text follows the loaded string
        /// resources.
        /// </summary>
        private void LoadToolTips()
        {
            this.buttonFixedDrives.ToolTip = Theme.ToolTipHelper.CreateTooltip(new Theme.CustomControl.ToolTipData("IDS_TOOLTIP_HARD_DISKS"));
            this.buttonOpticalDrives.ToolTip = Theme.ToolTipHelper.CreateTooltip(new Theme.CustomControl.ToolTipData("IDS_TOOLTIP_OPTICAL_DISC"));
            this.buttonNetworkDrives.ToolTip = Theme.ToolTipHelper.CreateTooltip(new Theme.CustomControl.ToolTipData("IDS_TOOLTIP_NETWORK"));
            this.buttonRemovableDrives.ToolTip = Theme.ToolTipHelper.CreateTooltip(new Theme.CustomControl.ToolTipData("IDS_TOOLTIP_REMOVABLE_DEVICES"));
            this.buttonCloud.ToolTip = Theme.ToolTipHelper.CreateTooltip(new Theme.CustomControl.ToolTipData("IDS_TOOLTIP_CLOUD"));
        }

        /// <summary>
        /// Handles the list box pop-up target drive selection change.
        /// </summary>
        private void ListBoxPopupSelectionChange()
        {
            // A null SelectedItem, as right after ShowPopupDropDown resets the index, leaves the
            // popup open and the selection unchanged.
            if (null != this.listBoxPopup.SelectedItem)
            {
                DeviceInfo diDriveInfo = this.listBoxPopup.SelectedItem as DeviceInfo;
                // An item that is not a DeviceInfo casts to null, which SetTheSelectedData treats
                // as clearing the selection.
                this.SetTheSelectedData(diDriveInfo);
                popupDropDown.IsOpen = false;
            }
        }

        /// <summary>
        /// Tracks the data of the selected target device.
        /// </summary>
        /// <param name="deviceInfo">the device Info.</param>
        private void SetTheSelectedData(DeviceInfo deviceInfo)
        {
            // clear selected target path when deviceinfo is null
            if (null == deviceInfo)
            {
                // Clears the path and optical flag, resets JobTargetType (clearing every default
                // button) and notifies through TargetPathEvent; size, sectors and disk number keep
                // their previous values.
                IsOpticalDriveSelected = false;
                selectedTargetPath = null;
                JobTargetType = JobTarget.Null;

                RaiseEvent(new RoutedEventArgs(UserControlTargets.TargetPathEvent));
                return;
            }

            // A device whose Text equals the signed-in user's email is treated as the cloud target
            // regardless of its other fields; buttonCloud_Click builds exactly such a device to
            // enter this branch.
            if (BIUCore.DataManager.MyCloudInstance.User != null && deviceInfo.Text.Equals(BIUCore.DataManager.MyCloudInstance.User.Email))
            {
                IsOpticalDriveSelected = false;
                JobTargetType = JobTarget.Cloud;
                selectedTargetPath = CloudHelper.GetDefaultPath();
                if (BIUCore.DataManager.MyCloudInstance.Subscription != null)
                {
                    if (BIUCore.DataManager.MyCloudInstance.Subscription.TotalSpace != null)
                    {
                        // Free cloud space is total minus used: 100 GB total with 35 GB used gives
                        // 65 GB.
                        SelectedTargetSize = BIUCore.DataManager.MyCloudInstance.Subscription.TotalSpace.Value - BIUCore.DataManager.MyCloudInstance.Subscription.UsedSpace.Value;
                    }
                }

                RaiseEvent(new RoutedEventArgs(TargetCloudPathEvent));

                return;
            }
            // Disabled entries (empty-list entries, locked source drives, too-small or system
            // partitions) fall through with no state change and no event.
            if (deviceInfo.IsEnabled)
            {
                _selectedDeviceInfoForRestoreTargetPage = deviceInfo;
                selectedTargetPath = deviceInfo.RootDirectory;
                // Assigned before the routed event is raised, so a handler of that event reads this
                // selection's size, sectors and disk number.
                SelectedTargetSize = deviceInfo.TotalSize;
                SelectedTargetStartSector = deviceInfo.StartSector;
                SelectedTargetEndSector = deviceInfo.EndSector;
                SelectedTargetDiskNumber = deviceInfo.DiskNumber;
                RoutedEventArgs selectPath = null;
                if (deviceInfo.Type == DriveType.CDRom)// as for optical device targets, need special handling
                {
                    // The root is cut to its first two characters plus a backslash: "E:\" becomes
                    // "E:" after Substring, TrimEnd leaves it, and "\" is appended to give "E:\";
                    // a root shorter than two characters is used unchanged.
                    string root = string.Empty;
                    if (deviceInfo.RootDirectory.Length >= 2)
                    {
                        root = deviceInfo.RootDirectory.Substring(0, 2);
                        root = root.TrimEnd('/', '\\');
                        root += "\\";
                    }
                    else
                    {
                        root = deviceInfo.RootDirectory;
                    }
                    selectedTargetPath = root;
                    IsOpticalDriveSelected = true;
                    JobTargetType = JobTarget.OpticalDevice;
                    selectPath = new RoutedEventArgs(TargetOpticalDeviceEvent);
                    RaiseEvent(selectPath);
                }
                else
                {
                    IsOpticalDriveSelected = false;
                    // Drive types other than Fixed, Removable and Network leave JobTargetType at
                    // its previous value, yet TargetPathEvent is still raised.
                    if (deviceInfo.Type == DriveType.Fixed)
                    {
                        JobTargetType = JobTarget.Fixed;
                    }
                    else if (deviceInfo.Type == DriveType.Removable)
                    {
                        JobTargetType = JobTarget.Removable;
                    }
                    else if (deviceInfo.Type == DriveType.Network)
                    {
                        JobTargetType = JobTarget.Network;
                    }
                    selectPath = new RoutedEventArgs(TargetPathEvent);
                    RaiseEvent(selectPath);
                }
            }
        }
        #endregion

        #region Load drives info

        /// <summary>
        /// LoadHardDisksInfo: Load Fixeddriver and removeable harddisk
        /// </summary>
        private void LoadHardDisksInfo()
        {
            try
            {
                // Throwing here jumps past the clearing below into the catch and finally blocks,
                // so the previous entries stay and the removable list still ends up non-empty.
                DriveInfo[] driveInfos = DriveInfo.GetDrives();
                if (null == driveInfos)
                {
                    throw new OperationCanceledException("No any drives found.");
                }
                // Both lists are cleared only after GetDrives succeeded, so a failing enumeration
                // leaves the previous entries in place.
                _collectionFixedDrives.Clear();
                _collectionRemoveableDrives.Clear();

                for (int i = 0; i < driveInfos.Length; ++i)
                {
                    DriveInfo driveInfo = driveInfos[i];
                    // Drives that are not ready are skipped, so every entry built below starts
                    // with IsEnabled true before DisableSelectedSourceDrive runs.
                    if (null != driveInfo && driveInfo.IsReady)
                    {
                        string driveRootPath = driveInfo.RootDirectory.ToString();
                        if (!String.IsNullOrEmpty(driveRootPath))
                        {
                            DriveType type = NBEngineInstance.Instance.GetDriverType(driveRootPath); //Fixed, Removable or Unknown
                            if (type == DriveType.Fixed || type == DriveType.Removable)
                            {
                                // A drive counts as Fixed only when both the engine and .NET
                                // report Fixed; an engine Fixed with any other .NET type, or an
                                // engine Removable, becomes Removable.
                                type = (type == DriveType.Fixed && driveInfo.DriveType == System.IO.DriveType.Fixed) ? DriveType.Fixed : DriveType.Removable;

                                // Condition: Volume Label is empty and type is harddisk.
                                // Description: Set the volumelabel as "HardDisk".
                                string displayText = string.Empty;
                                if (string.IsNullOrEmpty(driveInfo.VolumeLabel))
                                {
                                    if (type == DriveType.Fixed)
                                    {
                                        displayText += ResourceProvider.LoadString("IDS_HARD_DISKS");
                                    }
                                }
                                // Examples: label "Data" on D:\ gives "Data (D:)"; an unlabeled
                                // fixed C:\ gives the hard-disk string followed by " (C:)"; an
                                // unlabeled removable E:\ gives " (E:)" with a leading space.
                                displayText += driveInfo.VolumeLabel + " (" + driveInfo.Name.TrimEnd('\\') + ")";
                                string strFreeSpace = Theme.ThemeUtility.GetStringForSizeInHighestUnit(driveInfo.AvailableFreeSpace) + " " + ResourceProvider.LoadString("IDS_FREE");

                                DeviceInfo driveInfoDevice = new DeviceInfo
                                {
                                    Text = displayText,
                                    RootDirectory = driveRootPath,
                                    Type = type,
                                    IsEnabled = driveInfo.IsReady,
                                    DriveFormat = driveInfo.DriveFormat,
                                    TotalFreeSpace = driveInfo.TotalFreeSpace,
                                    TotalSize = driveInfo.TotalSize,
                                    VolumeLabel = driveInfo.VolumeLabel,
                                    FreeSpace = strFreeSpace
                                };
                                if (type == DriveType.Fixed)
                                {
                                    // The drive holding the Windows system directory gets a
                                    // warning image, compared case-insensitively by root path.
                                    if (string.Equals(driveRootPath, Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase))
                                    {
                                        driveInfoDevice.OSImage = (string)ResourceProvider.LoadResource("IMG_Path_Warning");
                                    }

                                    driveInfoDevice.ImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageDiskNormal");
                                    driveInfoDevice.HoverImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageDiskSelected");

                                    // Disabling happens before the entry is added, so the bound
                                    // list never shows a drive from SelectedDrives as enabled.
                                    DisableSelectedSourceDrive(driveInfoDevice);
                                    _collectionFixedDrives.Add(driveInfoDevice);
                                }
                                else if (type == DriveType.Removable)
                                {
                                    driveInfoDevice.ImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageExternalDiskNormal");
                                    driveInfoDevice.HoverImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageExternalDiskSelected");

                                    DisableSelectedSourceDrive(driveInfoDevice);
                                    _collectionRemoveableDrives.Add(driveInfoDevice);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("LoadHardDisksInfo Failed", ex);
            }
            finally
            {
                // Runs even after an exception, so the removable list always holds at least one
                // item and the removable button opens the popup whenever no single drive is
                // enabled.
                if (_collectionRemoveableDrives.Count <= 0)
                {
                    _collectionRemoveableDrives.Add(CreateNoneRemovableDrive());
                }
            }
        }

        private void LoadOpticalDiscsInfo()
        {
            try
            {
                _collectionOpticalDrives.Clear();
                // The array and the count passed to GetDevices are both 26; only the first nCount
                // entries it reports are read.
                BIUCore.Native.DeviceInfo[] deviceInfoArray = new BIUCore.Native.DeviceInfo[26];
                int nCount = ODDBackupMethods.GetDevices(deviceInfoArray, 26);
                // A zero or negative count yields one disabled entry, so after a successful call
                // the list is never empty.
                if (nCount <= 0)
                {
                    _collectionOpticalDrives.Add(new SCSIDeviceInfo()
                    {
                        Text = ResourceProvider.LoadString("IDS_NO_CONNECTED_OPTICAL_DEVICE"),
                        Type = DriveType.CDRom,
                        IsEnabled = false,
                        IsWriteable = false,
                        ImagePath = ResourceProvider.LoadString("IMG_Path_SmallimageMediaNormal"),
                        HoverImagePath = ResourceProvider.LoadString("IMG_Path_SmallimageMediaSelected")
                    });
                }
                else
                {
                    for (int i = 0; i < nCount; ++i)
                    {
                        BIUCore.Native.DeviceInfo deviceInfo = deviceInfoArray[i];
                        // RootDirectory is the drive letter plus ":\", so drive 'F' gives "F:\".
                        _collectionOpticalDrives.Add(new SCSIDeviceInfo()
                        {
                            Text = deviceInfo.Name,
                            RootDirectory = deviceInfo.Drive.ToString() + ":\\",
                            Type = DriveType.CDRom,
                            IsEnabled = true,
                            IsWriteable = true,
                            ImagePath = ResourceProvider.LoadString("IMG_Path_SmallimageMediaNormal"),
                            HoverImagePath = ResourceProvider.LoadString("IMG_Path_SmallimageMediaSelected")
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("LoadOpticalDiscsInfo", ex);
            }
        }

        /// <summary>
        /// Disables a drive whose display text contains any non-empty string from SelectedDrives,
        /// so those drives cannot be picked as targets; matching is by substring, so "C:" matches
        /// "System (C:)". Fixed drives also get a locked image, the system drive a distinct one;
        /// once disabled, later strings no longer match because IsEnabled is false.
        /// </summary>
        private void DisableSelectedSourceDrive(DeviceInfo driveInfo)
        {
            if (SelectedDrives == null || driveInfo == null)
            {
                return;
            }
            for (int i = 0; i < SelectedDrives.Count; ++i)
            {
                if (!String.IsNullOrEmpty(SelectedDrives[i]) && driveInfo.Text.Contains(SelectedDrives[i]) && driveInfo.IsEnabled)
                {
                    driveInfo.IsEnabled = false;
                    if (string.Equals(driveInfo.RootDirectory, Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase) && driveInfo.Type == DriveType.Fixed)
                    {
                        driveInfo.OSImage = (string)ResourceProvider.LoadResource("IMG_Path_SystemPartitionLocked32");
                        break;
                    }
                    else if (driveInfo.Type == DriveType.Fixed)
                    {
                        driveInfo.OSImage = (string)ResourceProvider.LoadResource("IMG_Path_HardDrivePartitionLocked32");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// LoadNetworkDrivesInfo: Load mapped network drives
        /// </summary>
        private void LoadNetworkDrivesInfo()
        {
            // COM, IO and security exceptions end enumeration silently, keeping whatever entries
            // were added before the failure; other exception types propagate to the caller.
            try
            {
                // Clearing first also discards shares appended by an earlier UPnP scan.
                _collectionNetworkDrives.Clear();
                DriveInfo[] driveInfos = DriveInfo.GetDrives();
                for (int i = 0; i < driveInfos.Length; ++i)
                {
                    string strDrive = driveInfos[i].RootDirectory.ToString();
                    if (strDrive.Length == 0)
                    {
                        continue;
                    }

                    // The helper's drive type, not DriveInfo.DriveType, decides which roots count
                    // as network drives.
                    DriveType type = Infrastructure.Helper.InfrastructureUtility.GetDriveType(strDrive);

                    if (type == DriveType.Network && (driveInfos[i].IsReady))
                    {
                        string volumeLabel = driveInfos[i].VolumeLabel;
                        // For a drive mapped to \\server\share, trimming and splitting at the last
                        // backslash gives label "share" and prefix "\\server", so the text becomes
                        // "share (\\server) (Z:)"; without a UNC path the volume label is kept.
                        string uncPath = Utilities.Common.Utility.GetUNCPath(strDrive);
                        if (!string.IsNullOrEmpty(uncPath))
                        {
                            uncPath = uncPath.TrimEnd('\\');
                            int n = uncPath.LastIndexOf('\\');
                            if (n >= 0 && n < uncPath.Length)
                            {
                                volumeLabel = uncPath.Substring(n + 1, uncPath.Length - n - 1);
                                string ip = uncPath.Substring(0, n);
                                if (!string.IsNullOrEmpty(ip))
                                {
                                    volumeLabel += " (" + ip + ")";
                                }
                            }
                        }

                        volumeLabel += " (" + driveInfos[i].Name.TrimEnd('\\') + ")";
                        string strFreeSpace = Theme.ThemeUtility.GetStringForSizeInHighestUnit(driveInfos[i].AvailableFreeSpace) + " " + ResourceProvider.LoadString("IDS_FREE");
                        _collectionNetworkDrives.Add(new DeviceInfo
                        {
                            Text = volumeLabel,
                            RootDirectory = strDrive,
                            Type = type,
                            IsEnabled = true,
                            FreeSpace = strFreeSpace,
                            ImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageNetWorksNormal"),
                            HoverImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageNetWorksSelected")
                        });
                    }
                }
            }
            catch (COMException)
            {
                //you will get trace of some getsystemdrive error .
            }
            catch (IOException)
            {
                //you will get trace of DriveNotFoundException
            }
            catch (System.Security.SecurityException)
            {
            }
        }

        #endregion
        #endregion

        #region Privatemethods
        //some UI Properties which binding UI properties to  GUI
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // Checks for subscribers first, so raising with none attached does nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region UPnPScanner

        private void upnpScanner_UPnPScanFinish()
        {
            // Detaches both scanner handlers, so later scanner events no longer reach this control
            // until StartUPnPScanning subscribes again.
            IsUPnPScanRunning = false;
            UPnPScanner.Instance.UPnPDeviceFound -= upnpScanner_UPnPDeviceFound;
            UPnPScanner.Instance.UPnPScanFinish -= upnpScanner_UPnPScanFinish;

            // The disabled entry is added only when neither mapped drives nor UPnP shares were
            // found.
            if (null != _collectionNetworkDrives && 0 == _collectionNetworkDrives.Count)
            {
                showNoNetworkConnected();
            }
        }

        public delegate void UPnPDeviceFoundProc(int nDeviceCount);

        /// <summary>
        /// When called off the UI thread, Invoke blocks the caller until this handler has run on
        /// the control's dispatcher thread.
        /// </summary>
        private void upnpScanner_UPnPDeviceFound(int nDeviceCount)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new UPnPDeviceFoundProc(upnpScanner_UPnPDeviceFound), new object[] { nDeviceCount });
                return;
            }

            LogHelper.UILogger.Debug("upnpScanner_UPnPDeviceFound");
            Collection<UPnPDeviceInfo> collectionDevices = UPnPScanner.Instance.CollectionUPnPDevices;
            // nDeviceCount is the number of new devices at the end of the scanner's list: with 5
            // devices and nDeviceCount 2, indexes 3 and 4 are added. If nDeviceCount exceeds the
            // list size the start index is negative and nothing is added.
            for (int i = collectionDevices.Count - nDeviceCount; i >= 0 && i < collectionDevices.Count; i++)
            {
                UPnPDeviceInfo upnpDevice = collectionDevices[i];
                string displayName = upnpDevice.ShareName;
                string path = upnpDevice.Path;

                // Falls back to the IP when the machine name is empty; share "backup" on machine
                // "nas" shows as "backup (\\nas)".
                string machineName = string.IsNullOrEmpty(upnpDevice.MachineName) ? upnpDevice.Ip : upnpDevice.MachineName;
                if (!string.IsNullOrEmpty(machineName))
                {
                    displayName += " (\\\\" + machineName + ")";
                }

                LogHelper.UILogger.DebugFormat("displayName={0}", displayName);

                _collectionNetworkDrives.Add(new DeviceInfo
                                    {
                                        Text = displayName,
                                        RootDirectory = path,
                                        Type = DriveType.Network,
                                        IsEnabled = true,
                                        ImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageNetWorksNormal"),
                                        HoverImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageNetWorksSelected")
                                    });
            }
        }

        /// <summary>
        /// Stops the scan but leaves the handlers attached; in this control they are detached only
        /// when the scanner raises UPnPScanFinish.
        /// </summary>
        private void StopUPnPScanning()
        {
            UPnPScanner.Instance.StopUPnPScanning();
        }

        /// <summary>
        /// Handlers are attached before the scan starts, so devices found right away are delivered
        /// to this control.
        /// </summary>
        private void StartUPnPScanning()
        {
            UPnPScanner.Instance.UPnPDeviceFound += new UPnPScanner.UPnPDeviceFoundHandler(upnpScanner_UPnPDeviceFound);
            UPnPScanner.Instance.UPnPScanFinish += new UPnPScanner.UPnPScanFinishHandler(upnpScanner_UPnPScanFinish);
            UPnPScanner.Instance.StartUPnPScanning();
            IsUPnPScanRunning = true;
        }

        #endregion

        /// <summary>
        /// Records the last pressed button (1 hard disks, 2 optical, 3 removable, 4 network, 5
        /// cloud) so listBoxPopup_Unloaded can return keyboard focus to it.
        /// </summary>
        private int ButtonId;
        #endregion

        #region Event dispatcher

        /// <summary>
        /// Raised first by every target button with that button's JobTarget, before any list is
        /// loaded.
        /// </summary>
        public event OpticalDeviceSelectedEventHandler DeviceSelected;

        /// <summary>
        /// Stops any UPnP scan and reloads drives; exactly one enabled hard disk is selected at
        /// once without a popup, otherwise the popup lists all hard disks, disabled ones included.
        /// With no hard disks at all nothing opens.
        /// </summary>
        private void buttonFixedDrives_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceSelected != null)
            {
                DeviceSelected(JobTarget.Fixed);
            }

            StopUPnPScanning();
            ButtonId = 1;
            LoadHardDisksInfo();
            var fixedDriveEnumerable = _collectionFixedDrives != null ? _collectionFixedDrives.Where(Item => Item.IsEnabled) : null;
            if (fixedDriveEnumerable != null && fixedDriveEnumerable.Count() == 1)
            {
                this.SetTheSelectedData(fixedDriveEnumerable.ElementAt(0));
            }
            else
            {
                if (_collectionFixedDrives.Count > 0)
                {
                    ShowPopupDropDown(sender);
                    this.listBoxPopup.ItemsSource = _collectionFixedDrives;
                    AutomationProperties.SetName(listBoxPopup, ResourceProvider.LoadString("IDS_HARD_DISKS"));
                }
            }
        }

        /// <summary>
        /// Same pattern as the hard-disk button; with no device the disabled entry makes the count
        /// nonzero, so the popup opens showing it.
        /// </summary>
        private void buttonOpticalDrives_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceSelected != null)
            {
               DeviceSelected(JobTarget.OpticalDevice);
            }

            StopUPnPScanning();
            ButtonId = 2;
            LoadOpticalDiscsInfo();
            var odds = null != _collectionOpticalDrives ? _collectionOpticalDrives.Where(Item => Item.IsEnabled) : null;
            if (null != odds && 1 == odds.Count())
            {
                SetTheSelectedData(odds.ElementAt(0));
            }
            else
            {
                if (_collectionOpticalDrives.Count > 0)
                {
                    ShowPopupDropDown(sender);
                    this.listBoxPopup.ItemsSource = _collectionOpticalDrives;
                    AutomationProperties.SetName(listBoxPopup, ResourceProvider.LoadString("IDS_OPTICAL_DISC"));
                }
            }
        }

        /// <summary>
        /// Same as the hard-disk button, but the removable list is never empty after loading, so
        /// with zero or several enabled drives the popup always opens.
        /// </summary>
        private void buttonRemovableDrives_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceSelected != null)
            {
                DeviceSelected(JobTarget.Removable);
            }

            StopUPnPScanning();
            ButtonId = 3;
            LoadHardDisksInfo();
            var removableDriveEnumerable = _collectionRemoveableDrives != null ? _collectionRemoveableDrives.Where(Item => Item.IsEnabled) : null;
            if (removableDriveEnumerable != null && removableDriveEnumerable.Count() == 1)
            {
                SetTheSelectedData(removableDriveEnumerable.ElementAt(0));
            }
            else
            {
                if (_collectionRemoveableDrives.Count > 0)
                {
                    ShowPopupDropDown(sender);
                    this.listBoxPopup.ItemsSource = _collectionRemoveableDrives;
                    AutomationProperties.SetName(listBoxPopup, ResourceProvider.LoadString("IDS_REMOVABLE_DEVICES"));
                }
            }
        }

        /// <summary>
        /// When signed in, a device whose Text is the user's email goes to SetTheSelectedData,
        /// which recognises it as the cloud target. Otherwise the target is still set to the
        /// default cloud path and announced, without a size update, before the sign-in view opens.
        /// </summary>
        private void buttonCloud_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceSelected != null)
            {
                DeviceSelected(JobTarget.Cloud);
            }

            StopUPnPScanning();
            ButtonId = 5;
            if (BIUCore.DataManager.MyCloudInstance != null && BIUCore.DataManager.MyCloudInstance.User != null && BIUCore.DataManager.MyCloudInstance.IsSignedIn)
            {
                SetTheSelectedData(new DeviceInfo() { Text = BIUCore.DataManager.MyCloudInstance.User.Email });
            }
            else
            {
                IsOpticalDriveSelected = false;
                JobTargetType = JobTarget.Cloud;
                selectedTargetPath = CloudHelper.GetDefaultPath();
                RaiseEvent(new RoutedEventArgs(TargetCloudPathEvent));
                BackItUp.Infrastructure.ViewController.Instance.GotoSignInView(true, BIUCore.Models.OnlineTarget.Null);
            }
        }

        /// <summary>
        /// Always opens the popup: mapped drives are listed at once and UPnP shares are appended to
        /// the same bound collection while it is open; any earlier scan is stopped before the list
        /// is cleared and refilled.
        /// </summary>
        private void buttonNetworkDrives_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceSelected != null)
            {
                DeviceSelected(JobTarget.Network);
            }

            ButtonId = 4;
            StopUPnPScanning();
            LoadNetworkDrivesInfo();
            StartUPnPScanning();
            ShowPopupDropDown(sender);
            this.listBoxPopup.ItemsSource = _collectionNetworkDrives;
            AutomationProperties.SetName(listBoxPopup, ResourceProvider.LoadString("IDS_NETWORK"));
        }

        /// <summary>
        /// Clearing PlacementTarget detaches the popup from the button it was opened under.
        /// </summary>
        private void popupDropDown_Closed(object sender, EventArgs e)
        {
            this.ChangePopupReplacementTarget(null);
        }

        /// <summary>
        /// Positions the arrow using screen rectangles: if the button's right edge is at or past
        /// the popup's, the arrow sits 15 units inside the popup's right edge; otherwise it moves
        /// left by the overhang. Example: popup width 300 ending at x=600 and button ending at 550
        /// give 300 - 50 - 15 = 235. When either width is zero the left margin stays 90.
        /// </summary>
        private void popupDropDown_Opened(object sender, EventArgs e)
        {
            if (this.popupDropDown == null)
            {
                return;
            }
            this.arrowIndicator.Visibility = Visibility.Visible;
            FrameworkElement element = this.popupDropDown.Child as FrameworkElement;
            FrameworkElement target = this.popupDropDown.PlacementTarget as FrameworkElement;

            if (target != null && element != null)
            {
                var pos = new Thickness(90, 2, 0, 0);
                Rect popupSize = new Rect(element.PointToScreen(new Point()), new Size(element.ActualWidth, element.ActualHeight));
                Rect targetSize = new Rect(target.PointToScreen(new Point()), new Size(target.ActualWidth, target.ActualHeight));

                if (popupSize.Width > 0 && targetSize.Width > 0)
                {
                    if (targetSize.Right >= popupSize.Right)
                    {
                        pos.Left = popupSize.Width - 15;
                    }
                    else if (targetSize.Right < popupSize.Right)
                    {
                        pos.Left = popupSize.Width - (popupSize.Right - targetSize.Right) - 15;
                    }
                }
                this.arrowIndicator.Margin = pos;
            }
        }


        /// <summary>
        /// Space applies the highlighted item as the selection; Escape closes the popup without
        /// selecting.
        /// </summary>
        private void listBoxPopup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                this.ListBoxPopupSelectionChange();
            }
            else if (e.Key == Key.Escape)
            {
                this.popupDropDown.IsOpen = false;
            }

        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its ListBoxItem, stopping at the
        /// ListBox or the root, and makes that item's data the selection before applying it.
        /// Marking the event handled stops the ListBox's own mouse handling. A click outside any
        /// item applies the current selection, which is none right after the popup opens.
        /// </summary>
        private void listBoxPopup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                var visualItemClicked = VisualTreeHelper.GetParent(e.OriginalSource as DependencyObject);

                while (!(visualItemClicked is ListBoxItem))
                {
                    visualItemClicked = VisualTreeHelper.GetParent(visualItemClicked);

                    if (visualItemClicked is ListBox || visualItemClicked == null)
                    {
                        break;
                    }
                }
                if (visualItemClicked is ListBoxItem)
                {
                    ListBoxItem clickItem = visualItemClicked as ListBoxItem;
                    this.listBoxPopup.SelectedItem = clickItem.DataContext;
                }
                this.ListBoxPopupSelectionChange();
                e.Handled = true;
            }
        }


        /// <summary>
        /// Resets the view to the target buttons with the partition list hidden, subscribes to
        /// cloud notifications, and re-raises IsCloudAccountChanged so bindings re-read it.
        /// </summary>
        private void userControlTargets_Loaded(object sender, RoutedEventArgs e)
        {
            gridTargets.Visibility = Visibility.Visible;
            partitionItemsControl.Visibility = Visibility.Collapsed;
            BIUCore.DataManager.MyCloudInstance.Notify += new CloudNotifyEventHandler(this.OnCloudNotify);
            this.OnPropertyChanged("IsCloudAccountChanged");
        }

        /// <summary>
        /// Removing a new delegate instance works because delegates compare equal by target and
        /// method, so the handler added in Loaded is detached.
        /// </summary>
        private void userControlTargets_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ChangePopupReplacementTarget(null);
            BIUCore.DataManager.MyCloudInstance.Notify -= new CloudNotifyEventHandler(this.OnCloudNotify);
        }

        private void ShowPopupDropDown(object button)
        {
            // Resetting the index means Space or a click on empty space applies nothing until an
            // item is picked.
            this.listBoxPopup.SelectedIndex = -1;
            ChangePopupReplacementTarget(button as UIElement);
            this.popupDropDown.IsOpen = true;
        }

        private void ChangePopupReplacementTarget(UIElement target)
        {
            this.popupDropDown.PlacementTarget = target;
        }

        /// <summary>
        /// Returns focus to the button that opened the popup and, for the network button, also
        /// stops the UPnP scan; value 5 has no case, so nothing happens after the cloud button.
        /// </summary>
        private void listBoxPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            switch (this.ButtonId)
            {
                case 1:
                    {
                        this.buttonFixedDrives.Focus();
                        break;
                    }
                case 2:
                    {
                        this.buttonOpticalDrives.Focus();
                        break;
                    }
                case 3:
                    {
                        this.buttonRemovableDrives.Focus();
                        break;
                    }
                case 4:
                    {
                        this.buttonNetworkDrives.Focus();
                        this.StopUPnPScanning();
                        break;
                    }
            }
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// Disabled entry for an empty removable list; SetTheSelectedData ignores it because
        /// IsEnabled is false.
        /// </summary>
        private DeviceInfo CreateNoneRemovableDrive()
        {
            return new DeviceInfo
            {
                Text = ResourceProvider.LoadString("IDS_NO_CONNECTED_DEVICE"),
                RootDirectory = "",
                Type = DriveType.Removable,
                IsEnabled = false,
                DriveFormat = string.Empty,
                TotalFreeSpace = 0,
                TotalSize = 0,
                VolumeLabel = "",
                ImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageExternalDiskNormal"),
                HoverImagePath = (string)ResourceProvider.LoadResource("IMG_Path_SmallimageExternalDiskSelected"),
                FreeSpace = string.Empty
            };
        }


        /// <summary>
        /// Each radio button in the restore partition list carries its DeviceInfo in Tag; a missing
        /// Tag is ignored.
        /// </summary>
        private void partitionItemsControlRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            DeviceInfo tabInfo = (sender as RadioButton).Tag as DeviceInfo;
            if (null != tabInfo)
            {
                SetTheSelectedData(tabInfo);
            }
        }

        private void buttonMouseLeave(object sender, MouseEventArgs e)
        {
            this.popupDropDown.IsOpen = false;
        }

        #region ILayoutRestore Members

        /// <summary>
        /// Clears IsDefault on all five buttons, then sets it on the one matching type, so at most
        /// one is default; Null and unlisted values leave none.
        /// </summary>
        public void SelectItem(JobTarget type)
        {
            buttonFixedDrives.IsDefault = false;
            buttonOpticalDrives.IsDefault = false;
            buttonNetworkDrives.IsDefault = false;
            buttonCloud.IsDefault = false;
            buttonRemovableDrives.IsDefault = false;
            switch (type)
            {
                case JobTarget.Fixed:
                    buttonFixedDrives.IsDefault = true;
                    break;
                case JobTarget.OpticalDevice:
                    this.buttonOpticalDrives.IsDefault = true;
                    break;
                case JobTarget.Network:
                    this.buttonNetworkDrives.IsDefault = true;
                    break;
                case JobTarget.Cloud:
                    this.buttonCloud.IsDefault = true;
                    break;
                case JobTarget.Removable:
                    this.buttonRemovableDrives.IsDefault = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only for JobTarget.Cloud: the cloud button is collapsed and the other four are made
        /// visible, which also shows an optical button that SetNavigationParam collapsed. Any other
        /// type changes nothing.
        /// </summary>
        public void HideItem(JobTarget type)
        {
            if (type == JobTarget.Cloud)
            {
                this.buttonFixedDrives.Visibility = Visibility.Visible;
                this.buttonRemovableDrives.Visibility = Visibility.Visible;
                this.buttonOpticalDrives.Visibility = Visibility.Visible;
                this.buttonNetworkDrives.Visibility = Visibility.Visible;
                this.buttonCloud.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
  

    }
}
