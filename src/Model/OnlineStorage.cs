/*
 * Bindable wrapper around one cloud storage account. It owns an IMyCloud connection and mirrors
 * that account's email and sign-in state. Construction stores the target, then adopts a supplied
 * cloud or creates one for Dropbox, Google Drive or OneDrive. Refresh copies the email into
 * ExtraInfo and the sign-in state into IsLoged. A cloud created here has its Notify event hooked,
 * so later sign-in notifications refresh those values. Replacing or disposing the cloud unhooks
 * the handler first, and Dispose releases it.
 */
using System;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;
using BackItUp.OnlineService;
using BackItUp.Theme.Interface;
using BIU = BIUCore;

namespace BackItUp.Modules.Backup.Model
{
    public class OnlineStorage : NotificationObject, IToggledCategory, IDisposable
    {
        #region Public members
        public BIU.Models.OnlineTarget Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                RaisePropertyChanged("Type");
            }
        }

        public Uri LoginUri
        {
            get
            {
                return loginUri;
            }
            set
            {
                loginUri = value;
                RaisePropertyChanged("LoginUri");
            }
        }

        public BIU.Cloud.IMyCloud Cloud
        {
            get
            {
                return cloud;
            }
            set
            {
                cloud = value;
                RaisePropertyChanged("Cloud");
            }
        }

        /// <summary>
        /// Asks the cloud on every read and is never announced; IsLoged is the notified copy taken
        /// by Refresh.
        /// </summary>
        public bool IsLogedIn
        {
            get
            {
                return BIU.Cloud.CloudExtension.IsLogedIn(Cloud);
            }
        }

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public String ExtraInfo
        {
            get
            {
                return extraInfo;
            }
            set
            {
                extraInfo = value;
                RaisePropertyChanged("ExtraInfo");
            }
        }

        public ImageSource Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                RaisePropertyChanged("Image");
            }
        }

        public ImageSource ImageChecked
        {
            get
            {
                return imageChecked;
            }
            set
            {
                imageChecked = value;
                RaisePropertyChanged("ImageChecked");
            }
        }

        public ImageSource ImageHover
        {
            get
            {
                return imageHover;
            }
            set
            {
                imageHover = value;
                RaisePropertyChanged("ImageHover");
            }
        }

        public ImageSource Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
                RaisePropertyChanged("Icon");
            }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public bool? IsLoged
        {
            get
            {
                return isLoged;
            }
            set
            {
                isLoged = value;
                RaisePropertyChanged("IsLoged");
            }
        }
        #endregion

        #region Private Members
        private BIU.Models.OnlineTarget type;
        private Uri loginUri;
        private BIU.Cloud.IMyCloud cloud;
        private String name = String.Empty;
        private String extraInfo = String.Empty;

        private ImageSource image;
        private ImageSource imageChecked;
        private ImageSource imageHover;
        private ImageSource icon;

        private bool isChecked = true;
        private bool? isLoged = false;
        private bool _alreadyDisposed;
        #endregion

        #region Ctor
        public OnlineStorage(BIU.Models.OnlineTarget type)
        {
            Type = type;
            // Targets other than the three handled providers leave Cloud null before Refresh runs.
            CreateCloud();
            Refresh();
        }

        /// <summary>
        /// A supplied cloud is adopted without subscribing to its Notify, so automatic refresh
        /// happens only for clouds created by CreateCloud.
        /// </summary>
        public OnlineStorage(BIU.Models.OnlineTarget type, BIU.Cloud.IMyCloud cloud)
        {
            Type = type;
            if (cloud != null)
            {
                Cloud = cloud;
            }
            else
            {
                CreateCloud();
            }
            Refresh();
        }
        #endregion

        #region Public method
        /// <summary>
        /// Takes a snapshot of the cloud state and raises notifications for ExtraInfo and IsLoged
        /// on every call.
        /// </summary>
        public void Refresh()
        {
            ExtraInfo = BIU.Cloud.CloudExtension.GetEmail(Cloud);
            IsLoged = BIU.Cloud.CloudExtension.IsLogedIn(Cloud);
        }

        public void CreateCloud()
        {
            // Releases any existing cloud first, so calling again replaces the connection instead
            // of adding a second Notify subscription.
            DestoryCloud();

            CloudStorageProvider provider = CloudStorageProvider.None;
            switch (Type)
            {
                case BIU.Models.OnlineTarget.Dropbox:
                    {
                        provider = CloudStorageProvider.Dropbox;
                        break;
                    }
                case BIU.Models.OnlineTarget.GoogleDrive:
                    {
                        provider = CloudStorageProvider.GoogleDrive;
                        break;
                    }
                case BIU.Models.OnlineTarget.OneDrive:
                    {
                        provider = CloudStorageProvider.OneDrive;
                        break;
                    }
                // For any other target the method returns with Cloud already cleared above.
                default:
                    return;
            }

            if (provider != CloudStorageProvider.None)
            {
                Cloud = new BIU.Cloud.MyCloud(provider, "");
                Cloud.Notify += new BIU.Cloud.CloudNotifyEventHandler(ICloud_Notify);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Unhooks the handler before dropping the reference, so a discarded cloud no longer calls
        /// back into this object.
        /// </summary>
        void DestoryCloud()
        {
            if (Cloud == null)
                return;

            Cloud.Notify -= new BIU.Cloud.CloudNotifyEventHandler(ICloud_Notify);
            Cloud = null;
        }

        /// <summary>
        /// Refreshes only when the cloud reports it is signed in. Other notifications, such as a
        /// sign-out, leave the previous email and IsLoged values in place.
        /// </summary>
        void ICloud_Notify(object sender, BIU.Cloud.CloudNotifyEventArgs e)
        {
            if (Cloud != null && Cloud.IsSignedIn)
            {
                Refresh();
            }
        }
        #endregion

        #region IDisposable.Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The _alreadyDisposed flag makes repeated calls do nothing.
            if (_alreadyDisposed)
                return;

            // The finalizer path skips DestoryCloud and leaves the cloud object alone.
            if (isDisposing)
            {
                DestoryCloud();
            }

            _alreadyDisposed = true;
        }

        /// <summary>
        /// Passes false, so finalization only sets the disposed flag.
        /// </summary>
        ~OnlineStorage()
        {
            Dispose(false);
        }
        #endregion
    }
}
