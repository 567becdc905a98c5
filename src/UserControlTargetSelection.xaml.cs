/*
 * Lets the user pick one backup destination and keeps its path and kind in dependency properties
 * that the view binds to. The constructor wires the selection events of the child
 * userControlTargets, then picks a starting path: the fixed, network or removable drive with the
 * most free space, else the first optical drive for jobs that are not copy backups. If that
 * throws, it falls back to an online storage path. Each selection sets JobTargetType before
 * TargetPath, so TargetPathChanged listeners see the matching kind, and then raises the bubbling
 * ValidateTargetsPath event so an ancestor can check the path. Index drives the tab order, and the
 * kind decides whether Browse is shown.
 */
using BackItUp.Theme.CustomControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utilities.Common;
using BIUCore.Models;
using System.Diagnostics;
using BackItUp.Modules.Backup.Controls;
using System.Windows.Automation;
using BackItUp.NLogger;
using System.IO;
using BIUCore.Native;
using BackItUp.Theme;
using BackItUp.Infrastructure.Navigation;
using BackItUp.Infrastructure.Helper;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// Interaction logic class for UserControlTargetSelection.xaml
    /// </summary>
    public partial class UserControlTargetSelection : UserControl, IDisposable
    {
        #region Define dependency properties
        public static readonly DependencyProperty TargetPathProperty =
            DependencyProperty.Register("TargetPath", typeof(string),
                                        typeof(UserControlTargetSelection),
                                        new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty JobTargetTypeProperty =
            DependencyProperty.Register("JobTargetType", typeof(JobTarget),
                                        typeof(UserControlTargetSelection),
                                        new UIPropertyMetadata(JobTarget.Undefined));

        public static readonly DependencyProperty HostNameProperty =
           DependencyProperty.Register("HostName", typeof(string),
                                       typeof(UserControlTargetSelection),
                                       new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IndexProperty =
           DependencyProperty.Register("Index", typeof(int),
                                       typeof(UserControlTargetSelection),
                                       new UIPropertyMetadata(0));

        public static readonly RoutedEvent RemoveItemEvent =
            EventManager.RegisterRoutedEvent("RemoveItem", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(UserControlTargetSelection));

        public event RoutedEventHandler RemoveItem
        {
            add { AddHandler(RemoveItemEvent, value); }
            remove { RemoveHandler(RemoveItemEvent, value); }
        }

        /// <summary>
        /// Bubbles up the tree each time textBoxPath_TextChanged() runs, which happens after every
        /// user pick and after a non-empty edit of the path box.
        /// </summary>
        public static readonly RoutedEvent ValidateTargetsPathEvent =
            EventManager.RegisterRoutedEvent("ValidateTargetsPath", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(UserControlTargetSelection));

        public event RoutedEventHandler ValidateTargetsPath
        {
            add { AddHandler(ValidateTargetsPathEvent, value); }
            remove { RemoveHandler(ValidateTargetsPathEvent, value); }
        }
        #endregion

        /// <summary>
        /// A plain flag that callers set and read through IsTargetPathError; nothing in this class
        /// sets it or acts on it.
        /// </summary>
        bool isTargetPathError = false;

        public event TargetPathChangedEventHandler TargetPathChanged;

        /// <summary>
        /// Read by GetDefaultPath during construction to decide whether an optical drive may be the
        /// default.
        /// </summary>
        private BackupNaviInfo naviInfo;

        /// <summary>
        /// Last value passed through the TargetPath setter, used only to detect real changes.
        /// </summary>
        private string _targetPath;

        /// <summary>
        /// Construction of UserControlTargetSelection
        /// </summary>
        public UserControlTargetSelection(BackupNaviInfo naviInfo)
        {
            InitializeComponent();
            this.DataContext = this;
            this.naviInfo = naviInfo;
            this.LoadToolTips();
            userControlTargets.DeviceSelected += userControlTargets_DeviceSelected;
            userControlTargets.TargetPathItemChanged += SelectedTargetPath;
            userControlTargets.TargetOpticalDeviceItem += SelectedTargetOpticalDevice;
            userControlTargets.TargetCloudPathItemChanged += SelectCloudAccount;
            // Sets up the child before GetDefaultPath runs, because GetDefaultPath can read the
            // child's OpticalDriveList.
            userControlTargets.SetNavigationParam(naviInfo);
            try
            {
                this.TargetPath = GetDefaultPath();
                this.JobTargetType = this.TargetPath.GetTypeForDrive();
            }
            catch (Exception ex) 
            {
                this.TargetPath = "Online Storage\\Ellemex BackItUp\\";//default as online storage
                // Appends the machine name, so a computer named PC1 gives "Online Storage\Ellemex
                // BackItUp\PC1".
                this.TargetPath += Utility.GetComputerName();
                this.JobTargetType = JobTarget.Online;
                LogHelper.UILogger.Debug("UserControlTargetSelection.ctr exception. try to redirect to online target", ex);
            }

            // The JobTargetType setter only updates this control's Browse button, so the child's
            // kind is copied here by hand.
            userControlTargets.JobTargetType = this.JobTargetType;
        }

        /// <summary>
        /// If Targets path error set true.
        /// </summary>
        public bool IsTargetPathError
        {
            get { return isTargetPathError; }
            set { isTargetPathError = value; }
        }

        public UserControlTargets UserControlTrg
        {
            get { return userControlTargets; }
        }

        public string TargetPath
        {
            get { return (string)GetValue(TargetPathProperty); }
            set
            {
                try
                {
                    // The dependency property is written first. Change detection then compares
                    // against _targetPath rather than the property, so the event and the
                    // error-text reset happen only for writes made through this setter.
                    SetValue(TargetPathProperty, value);
                    if (_targetPath != value)
                    {
                        this._targetPath = value;
                        this.textBlockErrorMsg.Text = string.Empty;
                        if (this.TargetPathChanged != null)
                        {
                            this.TargetPathChanged(this._targetPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from SetValue or from a TargetPathChanged handler is logged
                    // and shown as the retry message instead of being rethrown.
                    LogHelper.UILogger.Error("Set TargetPath exception:", ex);
                    this.textBlockErrorMsg.Text = ResourceProvider.LoadString("IDS_ONLINE_TRYAGAIN");
                }
             
            }
        }

        public long SelectedTargetSize { get; set; }

        public int Index
        {
            get { return (int)GetValue(IndexProperty); }
            // Setting the property through this wrapper is what recomputes the tab order; the
            // default of 0 leaves it unset until the first assignment.
            set
            {
                SetValue(IndexProperty, value);
                SetTabOrder();
            }
        }

        public JobTarget JobTargetType
        {
            get { return (JobTarget)GetValue(JobTargetTypeProperty); }
            set
            {
                SetValue(JobTargetTypeProperty, value);
                OnJobTargetTypeChanged();
            }
        }

        public string HostName
        {
            get { return (string)GetValue(HostNameProperty); }
            set
            {
                SetValue(HostNameProperty, value);
            }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Set controls' tab order by index.
        /// </summary>
        void SetTabOrder()
        {
            // Index 1 gives the tab indexes 0, 2, 3, 4, 5, 6 and 7. Any other index uses a block
            // of eight slots, so Index 2 gives 9, 11, 12, 13, 14, 15 and 16. In both branches the
            // slot right after the selection button is skipped.
            if (Index == 1)
            {
                buttonTargetSelection.TabIndex = Index - 1;
                userControlTargets.buttonFixedDrives.TabIndex = Index + 1;
                userControlTargets.buttonOpticalDrives.TabIndex = Index + 2;
                userControlTargets.buttonRemovableDrives.TabIndex = Index + 3;
                userControlTargets.buttonNetworkDrives.TabIndex = Index + 4;
                textBoxPath.TabIndex = Index + 5;
                buttonBrowse.TabIndex = Index + 6;
            }
            else
            {
                buttonTargetSelection.TabIndex = (Index - 1) * 8 + 1;
                userControlTargets.buttonFixedDrives.TabIndex = (Index - 1) * 8 + 3;
                userControlTargets.buttonOpticalDrives.TabIndex = (Index - 1) * 8 + 4;
                userControlTargets.buttonRemovableDrives.TabIndex = (Index - 1) * 8 + 5;
                userControlTargets.buttonNetworkDrives.TabIndex = (Index - 1) * 8 + 6;
                textBoxPath.TabIndex = (Index - 1) * 8 + 7;
                buttonBrowse.TabIndex = (Index - 1) * 8 + 8;
            }
            // The numbered name is set on the selection button for UI automation only when the
            // formatted resource text is not empty.
            string automatedID = string.Format(
                          ResourceProvider.LoadString("IDS_TARGET_SELECTION_NUMBER"), Index);
            if (!string.IsNullOrEmpty(automatedID))
                AutomationProperties.SetName(this.buttonTargetSelection, automatedID);
            automatedID = string.Format(
                          ResourceProvider.LoadString("IDS_REMOVE_TARGET_SELECTION_NUMBER"), Index);
        }

        void userControlTargets_DeviceSelected(JobTarget type)
        {
        }

        /// <summary>
        /// Handle JobTargetType changes
        /// </summary>
        void OnJobTargetTypeChanged()
        {
            // Online and optical targets have no folder to browse, so the button is collapsed for
            // them and visible for every other kind.
            this.buttonBrowse.Visibility = this.JobTargetType == JobTarget.Online ||
                this.JobTargetType == JobTarget.Optical
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The typed text, without trailing spaces, becomes the current target before the
                // dialog opens. Its trimmed form is used as the dialog's starting folder.
                TargetPath = this.textBoxPath.Text.TrimEnd(' ');
                var trimedStr = TargetPath;
                trimedStr = Utility.TrimTargetPath(trimedStr);
                var desc =  ResourceProvider.LoadString("IDS_EMPTY_FILENAME_MSG");
                String selectPath = "";
                // For online targets no dialog opens, so selectPath stays empty and nothing after
                // this changes.
                if (this.JobTargetType != JobTarget.Online)
                {
                   selectPath = PathHelper.BrowseFolder(desc, trimedStr);
                } 
                if (!string.IsNullOrWhiteSpace(selectPath))
                {
                    // A folder on an optical disc is ignored. For any other folder, the kind is
                    // taken from the chosen path and set before the path itself, then the child is
                    // told to highlight and adopt that kind.
                    if (!Utility.IsOpticalDisc(selectPath))
                    {
                        JobTargetType = selectPath.GetTypeForDrive();
                        TargetPath = selectPath;
                        userControlTargets.SelectItem(JobTargetType);
                        userControlTargets.JobTargetType = JobTargetType;

                        textBoxPath_TextChanged();
                    }
                }
            
            }
            catch (System.Runtime.InteropServices.COMException comException)
            {
                LogHelper.UILogger.Error("buttonBrowse_Click COMException", comException);
            }
            catch (Exception exception)
            {
                LogHelper.UILogger.Error("buttonBrowse_Click Exception", exception);
            }
            // Focus returns to Browse after every outcome, including a cancelled dialog and logged
            // errors.
            this.buttonBrowse.Focus();
        }

        /// <summary>
        /// Routes validation to whichever ancestor handles ValidateTargetsPathEvent; every
        /// selection path in this class ends here.
        /// </summary>
        private void textBoxPath_TextChanged()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UserControlTargetSelection.ValidateTargetsPathEvent);
            RaiseEvent(newEventArgs);
        }

        private void textBoxPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            TargetPath = textBoxPath.Text;
            // The comparison is exact and case-sensitive, so only the literal text "Image
            // Recorder" disables Browse.
            buttonBrowse.IsEnabled = !(textBoxPath.Text.Equals("Image Recorder"));
            // Clearing the box still updates TargetPath, but it raises no validation.
            if (!string.IsNullOrEmpty(TargetPath))
            {
                textBoxPath_TextChanged();
            }
        }

        /// <summary>
        /// The path selected by user preset control.
        /// </summary>
        private void SelectedTargetPath(object sender, RoutedEventArgs e)
        {
            string path = userControlTargets.SelectedTargetPath.TrimEnd(' ');
            // An empty or all-space selection is ignored and leaves the current kind and path as
            // they are.
            if (string.IsNullOrEmpty(path))
                return;
            // The kind is copied before the path so that TargetPathChanged handlers, which run
            // inside the TargetPath setter, already see the new kind.
            JobTargetType = userControlTargets.JobTargetType;
            // Drive choices get a "Ellemex BackItUp" subfolder, for example "D:\" becomes
            // "D:\Ellemex BackItUp".
            TargetPath = Path.Combine(path, "Ellemex BackItUp");

            // Re-enables Browse, which an optical choice or the "Image Recorder" text may have
            // disabled earlier.
            if (buttonBrowse.IsEnabled == false)
                buttonBrowse.IsEnabled = true;
            textBoxPath_TextChanged();
            this.textBoxPath.Focus();
        }

        private void SelectedTargetOpticalDevice(object sender, RoutedEventArgs e)
        {
            JobTargetType = userControlTargets.JobTargetType;
            // Browse stays disabled for optical devices, and the device path is used as given,
            // with no subfolder appended, no trimming and no empty check.
            buttonBrowse.IsEnabled = !(JobTargetType == JobTarget.Optical);
            textBoxPath_TextChanged();
            TargetPath = userControlTargets.SelectedTargetPath;
        }

        private void SelectCloudAccount(object sender, RoutedEventArgs e)
        {
            string path = userControlTargets.SelectedTargetPath.TrimEnd(' ');
            if (string.IsNullOrEmpty(path))
                return;
            JobTargetType = userControlTargets.JobTargetType;
            // Cloud paths are used as given, with no subfolder. The size reported by the child is
            // kept for callers.
            TargetPath = path;
            SelectedTargetSize = userControlTargets.SelectedTargetSize;
            // Only enabled state is restored here. Visibility is separate, and
            // OnJobTargetTypeChanged keeps the button collapsed for online targets.
            if (buttonBrowse.IsEnabled == false)
                buttonBrowse.IsEnabled = true;

            textBoxPath_TextChanged();
            this.textBoxPath.Focus();
        }

        /// <summary>
        /// Loaded event handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initial keyboard focus goes to the first drive-kind button.
            this.userControlTargets.buttonFixedDrives.Focus();
        }

        /// <summary>
        /// Load tool tip for the browse button.
        /// </summary>
        private void LoadToolTips()
        {
            buttonBrowse.ToolTip = ToolTipHelper.CreateTooltip(new ToolTipData("IDS_TOOLTIP_BROWSE_FOR_DIRECTORY"));
        }

        private string GetDefaultPath()
        {
            string defaultPath = string.Empty;
            DriveInfo[] allDrives = null;
            try
            {
                // If listing drives fails, the method returns an empty path and skips the optical
                // fallback as well.
                allDrives = DriveInfo.GetDrives();
            }
            catch (Exception)
            {
                return defaultPath;
            }
 
            // Preference order is fixed, internal, network and then removable drives, and the
            // drive with the most free space wins within each kind. Drive names end in a
            // backslash, so "C:\" gives "C:\Ellemex BackItUp".
            string selectedTargetPath = getMaxFreePartitionByType(allDrives, JobTarget.FixedDrive);
            if (!string.IsNullOrEmpty(selectedTargetPath))
                return selectedTargetPath + "Ellemex BackItUp";

            selectedTargetPath = getMaxFreePartitionByType(allDrives, JobTarget.NetworkDrive);
            if (!string.IsNullOrEmpty(selectedTargetPath))
                return selectedTargetPath + "Ellemex BackItUp";

            selectedTargetPath = getMaxFreePartitionByType(allDrives, JobTarget.RemovableDrive);
            if (!string.IsNullOrEmpty(selectedTargetPath))
                return selectedTargetPath + "Ellemex BackItUp";

            // Optical drives are considered only when navigation info with a temporary job exists
            // and that job is not a copy backup. The optical root is returned without the
            // subfolder.
            if (naviInfo != null && naviInfo.TempJob != null && !naviInfo.TempJob.ExtendJobTarget.IsCopyBackup)
            {
                selectedTargetPath = getFirstCDPartition();
                if (!string.IsNullOrEmpty(selectedTargetPath))
                    return selectedTargetPath;
            }

            // An empty result here leaves the constructor with an empty TargetPath and does not
            // trigger the online fallback.
            return defaultPath;
        }
        public void updateTargetPath(String path, JobTarget type)
        {
            // Only the child's kind is changed here; this control's JobTargetType and Browse
            // visibility keep their old values. The path goes through the TargetPath setter, so
            // TargetPathChanged can fire.
            userControlTargets.JobTargetType = type;
            TargetPath = path;
        }

        public String getMaxFreePartitionByType(DriveInfo[] allDrives, JobTarget type)
        {
            try
            {
                // IsReady is tested first, and && short-circuits, so drives that are not ready are
                // dropped before their kind or free space is read. If fixed drive C: has 50 GB
                // free and D: has 200 GB free, the result is "D:\".
                var driveSource = from o in allDrives where o.IsReady
                                  && o.Name.GetTypeForDrive() == type
                                  orderby o.AvailableFreeSpace descending
                                  select o;

                var drive = driveSource.FirstOrDefault();
                if (drive != null)
                    return drive.Name;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public String getFirstCDPartition()
        {
            SCSIDeviceInfo drive = userControlTargets.OpticalDriveList.FirstOrDefault();
            // Only the first optical drive is checked. Its first two characters are kept and one
            // backslash is added, so "E:\" or "E:/" becomes "E:\".
            if (!string.IsNullOrEmpty(drive.RootDirectory))
            {
                return drive.RootDirectory.Substring(0, 2).TrimEnd('/', '\\') + "\\";
            }
            return string.Empty;
        }

        public void SetNavigationParam(BackupNaviInfo naviInfo)
        {
            // This forwards to the child only; the naviInfo field read by GetDefaultPath keeps the
            // value given to the constructor.
            if (this.userControlTargets != null) this.userControlTargets.SetNavigationParam(naviInfo);
        }
    }
}
