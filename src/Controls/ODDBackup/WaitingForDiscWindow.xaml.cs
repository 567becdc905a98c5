/*
 * Shows a dialog asking the user to insert a disc, and lets them choose which optical drive to use
 * while waiting. The constructor runs Init before it sets DataContext to the window itself. Init
 * fills the message texts from the ActionUtility in the dialog arguments. It then loads the
 * devices reported by ODDBackupMethods.GetDevices into DeviceList and preselects the entry whose
 * drive letter matches the job's target path. Changing SelectedIndex afterwards passes the chosen
 * device back to ODDBackupMethods.SetCurrentDevice. Result starts as No and becomes Cancel when
 * the window is cancelled or closed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Utilities.Common;
using BackItUp.Theme.CustomControl;
using BackItUp.Infrastructure.Models.PopupExtension;
using BIUCore.Event;
using BIUCore.Native;
using Microsoft.Practices.Prism.Commands;
using System.Collections.ObjectModel;

namespace BackItUp.Modules.Backup.Controls.ODDBackup
{
    /// <summary>
    /// Interaction logic for WaitingForDiscWindow.xaml
    /// </summary>
    public partial class WaitingForDiscWindow : NormalWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds a format template at first; Init replaces it with the formatted text, with the
        /// disc number filled in.
        /// </summary>
        private string insertDiscInfo = ResourceProvider.LoadString("IDS_WAIT_DISC_MSG");
        private string discTypeInRecorder = string.Empty;
        private string discRequired = string.Empty;

        private ObservableCollection<DisplayDiscInfo> deviceList = new ObservableCollection<DisplayDiscInfo>();
        private ShowDialogEventArgs arg;
        public string InsertDiscInfo
        {
            get { return insertDiscInfo; }
            set { insertDiscInfo = value; OnPropertyChanged("InsertDiscInfo"); }
        }

        public string DiscTypeInRecorder
        {
            get { return discTypeInRecorder; }
            set { discTypeInRecorder = value; OnPropertyChanged("DiscTypeInRecorder"); }
        }

        public string DiscRequired
        {
            get { return discRequired; }
            set { discRequired = value; OnPropertyChanged("DiscRequired"); }
        }

        public ObservableCollection<DisplayDiscInfo> DeviceList
        {
            get { return deviceList; }
            set { deviceList = value; OnPropertyChanged("DeviceList"); }
        }

        /// <summary>
        /// Starts at 0, so the first device is selected unless Init finds a drive matching the
        /// target path.
        /// </summary>
        private int selectedIndex = 0;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Only a real change reaches the native layer, so setting the same index again
                // does nothing.
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    // Takes the DeviceInfo of the list entry at the new index and passes it by ref
                    // to SetCurrentDevice.
                    DeviceInfo device = DeviceList[selectedIndex].DeviceInfo;
                    ODDBackupMethods.SetCurrentDevice(ref device);
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        public ResultCode Result
        {
            get;
            private set;
        }

        public WaitingForDiscWindow(ShowDialogEventArgs arg)
        {
            InitializeComponent();
            // Whether the command can run is decided by the base window's CanExcute.
            this.CancelCommand = new DelegateCommand<object>(OnCancel, base.CanExcute);
            this.arg = arg;
            this.Init();
            DataContext = this;
        }

        private void NormalWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void NormalWindow_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Init()
        {
            // Stays No unless the cancel command or OnClose sets Cancel.
            this.Result = ResultCode.No;

            InsertDiscInfo = string.Format(InsertDiscInfo, arg.ActionUtility.ODDInsertDicsNo);

            DiscRequired = arg.ActionUtility.Messages.Message1;

            // A null or empty Message2 falls back to the empty-media text.
            string temp = string.IsNullOrEmpty(arg.ActionUtility.Messages.Message2) ? ResourceProvider.LoadString("IDS_EMPTY_MEDIA") : arg.ActionUtility.Messages.Message2;
            DiscTypeInRecorder = temp;

            //Get Device List
            DeviceInfo[] deviceInfos = new DeviceInfo[26];
            // The array gives 26 slots, and count says how many were filled; zero or less leaves
            // DeviceList empty.
            int count = ODDBackupMethods.GetDevices(deviceInfos, 26);

            if (count > 0)
            {
                //Find ODD Device
                for (int i = 0; i < count; i++)
                {
                    DeviceInfo teminfo = deviceInfos[i];
                    DeviceList.Add(new DisplayDiscInfo { DeviceInfo = teminfo, ID = teminfo.Id, Name = teminfo.Name });
                    string targetPath = arg.ActionUtility.ODDJob.TargetPath;
                    // Matches the first character of the target path against the drive letter; for
                    // example, "E:\Backup" selects the device whose Drive is 'E'. If several
                    // devices match, the last one wins. Writing the field directly skips the
                    // setter, so SetCurrentDevice is not called for this preselection.
                    if (targetPath.First() == teminfo.Drive)
                    {
                        selectedIndex = i;
                        OnPropertyChanged("SelectedIndex");
                    }
                }
            }
        }

        protected override void OnClose()
        {
            // Closing through the base window also counts as a cancel.
            Result = ResultCode.Cancel;
            base.OnClose();
        }

        private void OnCancel(object obj)
        {
            // Result is set before Close so that callers reading it afterwards see Cancel.
            Result = ResultCode.Cancel;
            base.Close();
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when a handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
