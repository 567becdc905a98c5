/*
 * Shows a guide dialog for one online storage target. The constructor makes the window its own
 * binding source, attaches it to the main window when one exists, and shows either the Google
 * Drive or the OneDrive wrapper. Both wrappers start collapsed, so any other target leaves both
 * hidden.
 */
namespace BackItUp.Modules.Backup
{
    using BIUCore.Models;
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Controls;
    using BackItUp.Theme.CustomControl;

    /// <summary>
    /// Interaction logic for OnlineGuideWindow.xaml
    /// </summary>
    public partial class OnlineGuideWindow : NormalWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// These initializers run before the constructor body; each loads a resource message and
        /// puts the storage service's name in place of the [STORAGE_NAME] token.
        /// </summary>
        public string GoogleDriveMsg1 { get; set; } = Utilities.Common.ResourceProvider.LoadString("IDS_BACKUP_ONLINEGUIDE_GOOGLEDRIVE_MSG1").Replace("[STORAGE_NAME]", "Google Drive");
        public string OneDriveMsg1 { get; set; } = Utilities.Common.ResourceProvider.LoadString("IDS_BACKUP_ONLINEGUIDE_ONEDRIVE_MSG1").Replace("[STORAGE_NAME]", "Microsoft OneDrive");

        /// <summary>
        /// The setters raise notification on every assignment, not only on change, so the bound
        /// view updates when the constructor sets one after DataContext has been assigned.
        /// </summary>
        private Visibility googleDriveWrapperVisibility = Visibility.Collapsed;
        public Visibility GoogleDriveWrapperVisibility
        {
            get
            {
                return googleDriveWrapperVisibility;
            }
            set
            {
                googleDriveWrapperVisibility = value;
                OnPropertyChanged("GoogleDriveWrapperVisibility");
            }
        }

        private Visibility oneDriveWrapperVisibility = Visibility.Collapsed;
        public Visibility OneDriveWrapperVisibility
        {
            get
            {
                return oneDriveWrapperVisibility;
            }
            set
            {
                oneDriveWrapperVisibility = value;
                OnPropertyChanged("OneDriveWrapperVisibility");
            }
        }

        /// <summary>
        /// Owner is set only when an application main window exists, so the dialog is tied to that
        /// window.
        /// </summary>
        public OnlineGuideWindow(OnlineTarget onlineTarget)
        {
            InitializeComponent();
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                Owner = Application.Current.MainWindow;
            }
            DataContext = this;

            switch (onlineTarget)
            {
                case OnlineTarget.GoogleDrive:
                    GoogleDriveWrapperVisibility = Visibility.Visible;
                    break;
                
                case OnlineTarget.OneDrive:
                    OneDriveWrapperVisibility = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed between the check and the
        /// call cannot turn it into a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
