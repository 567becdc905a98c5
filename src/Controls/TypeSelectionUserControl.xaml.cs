/*
 * Shows and changes the selected backup job type, choosing among Copy, Snapshot and Sync entries
 * that carry localized names and images. ClickCommand opens the list, and
 * JobTaskTypeSelectedCommand picks an entry and closes it again. Every assignment to
 * CurrentJobTaskType copies the entry's Image, ImageOver and Name into bindable properties and
 * then publishes BackupTypeSelectedEvent through the Prism event aggregator. The control also
 * subscribes to TypeSelectedEvent, so a selection made elsewhere is matched by type, applied here
 * and published again. The first entry becomes the selection when the control is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using BackItUp.Infrastructure;
using BackItUp.Modules.Backup.Event;
using System.Windows.Media;
using System.ComponentModel;
using BackItUp.Modules.Backup.Model;
using static BackItUp.Modules.Backup.Model.JobTask;
using Utilities.Common;
using BackItUp.NLogger;

namespace BackItUp.Modules.Backup.Controls
{
    /// <summary>
    /// Codes for <see cref="TypeSelectionUserControl"/>
    /// </summary>
    public partial class TypeSelectionUserControl : INotifyPropertyChanged
    {
        #region [ Fields ]
        private string text = string.Empty;
        private ImageSource image;
        private ImageSource imageOver;
        private bool isOpen;
        private BackupTypeInfo currentJobTaskType;
        /// <summary>
        /// The entries are built in this order, so Copy, being first, is the initial selection.
        /// ImageHover is stored on each entry but is not copied by this control.
        /// </summary>
        private IList<BackupTypeInfo> typeInfos = new List<BackupTypeInfo>
        {
            new BackupTypeInfo(JobTaskType.Copy)
            {
                Name = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_COPY"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_COPY_NORMAL"),
                ImageOver = ResourceProvider.LoadImageSource("IMG_BACKUP_COPY_SELECTED"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_COPY_OVER")
            },
            new BackupTypeInfo(JobTaskType.Snapshot)
            {
                Name = ResourceProvider.LoadString("IDS_BACKUP_LOCAL_SNAPSHOT"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_SNAPSHOT_NORMAL"),
                ImageOver = ResourceProvider.LoadImageSource("IMG_BACKUP_SNAPSHOT_SELECTED"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_SNAPSHOT_OVER")
            },
            new BackupTypeInfo(JobTaskType.Sync)
            {
                Name = ResourceProvider.LoadString("IDS_UPGRADE_SYNC"),
                Image = ResourceProvider.LoadImageSource("IMG_BACKUP_SYNC_NORMAL"),
                ImageOver = ResourceProvider.LoadImageSource("IMG_BACKUP_SYNC_SELECTED"),
                ImageHover = ResourceProvider.LoadImageSource("IMG_BACKUP_SYNC_OVER")
            }
        };
        #endregion
        #region [ Properties ]
        /// <summary>
        /// Resolved from the ServiceLocator in the constructor. When it is null, the display still
        /// changes but no selection event is published and no TypeSelectedEvent subscription
        /// exists.
        /// </summary>
        private IEventAggregator EventAggregator { get; set; }

        public bool IsLicenseLimited { get; set; }

        public ImageSource Image
        {
            get { return this.image; }
            set
            {
                this.image = value;
                this.OnPropertyChanged("Image");
            }
        }

        public ImageSource ImageOver
        {
            get { return this.imageOver; }
            set
            {
                this.imageOver = value;
                this.OnPropertyChanged("ImageOver");
            }
        }

        public string Text
        {
            get { return this.text; }
            set
            {
                this.text = value;
                this.OnPropertyChanged("Text");
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                this.OnPropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// The value must not be null: the field is stored and PropertyChanged raised before the
        /// entry's images and name are read, which would throw NullReferenceException. The event is
        /// published on every set, even when the same entry is chosen again. Choosing the Sync
        /// entry, for example, shows its normal and selected images and its name, then publishes a
        /// BackupTypeSelectedEventArgs that wraps that entry.
        /// </summary>
        public BackupTypeInfo CurrentJobTaskType
        {
            get { return this.currentJobTaskType; }
            set
            {
                this.currentJobTaskType = value;
                this.OnPropertyChanged("CurrentJobTaskType");
                this.Image = this.currentJobTaskType.Image;
                this.ImageOver = this.currentJobTaskType.ImageOver;
                this.Text = this.currentJobTaskType.Name;
                // Without an aggregator the displayed image and text are already updated; only the
                // publish is skipped.
                if (EventAggregator == null) return;
                var eventArgs = new BackupTypeSelectedEventArgs()
                {
                    BackupTypeInfo = currentJobTaskType
                };
                if (eventArgs == null || EventAggregator == null)
                {
                    return;
                }
                EventAggregator.GetEvent<BackupTypeSelectedEvent>().Publish(eventArgs);
            }
        }

        /// <summary>
        /// Replacing the list does not change CurrentJobTaskType; the new list only affects later
        /// lookups in OnTypeSelected.
        /// </summary>
        public IList<BackupTypeInfo> TypeInfos
        {
            get { return this.typeInfos; }
            set
            {
                this.typeInfos = value;
                this.OnPropertyChanged("TypeInfos");
            }
        }

        public ICommand ClickCommand { get; private set; }

        public ICommand JobTaskTypeSelectedCommand { get; private set; }
        #endregion
        #region [ .ctor ]
        /// <summary>
        /// The constructor of <see cref="TypeSelectionUserControl"/>
        /// </summary>
        public TypeSelectionUserControl()
        {
            this.InitializeComponent();
            // ServiceLocator.Current has to be configured before this control is created, because
            // the aggregator is fetched during construction.
            this.EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (this.EventAggregator != null)
            {
                // ThreadOption.UIThread makes Prism deliver the event on the UI thread, so
                // OnTypeSelected can update bound properties even when the event is published from
                // another thread.
                this.EventAggregator.GetEvent<TypeSelectedEvent>().Subscribe(this.OnTypeSelected, ThreadOption.UIThread);
            }
            this.ClickCommand = new DelegateCommand(this.OnClick);
            this.JobTaskTypeSelectedCommand = new DelegateCommand<BackupTypeInfo>(this.OnJobTaskTypeSelectedCommand);
            // Runs the full setter, so the first entry's images and name are shown and a
            // BackupTypeSelectedEvent is published during construction.
            this.CurrentJobTaskType = this.TypeInfos.FirstOrDefault();

            this.DataContext = this;
        }

        /// <summary>
        /// The destructor of <see cref="TypeSelectionUserControl"/>
        /// </summary>
        ~TypeSelectionUserControl()
        {
            if (this.EventAggregator != null)
            {
                this.EventAggregator.GetEvent<TypeSelectedEvent>().Unsubscribe(this.OnTypeSelected);
            }
        }
        #endregion
        #region [ Private methods ]
        private void OnTypeSelected(TypeSelectedEventArgs obj)
        {
            if (obj == null) return;
            // A type missing from TypeInfos leaves the selection unchanged too.
            BackupTypeInfo typeInfo = this.TypeInfos.FirstOrDefault(item => item.Type == obj.JobTaskType);
            if (typeInfo == null) return;
            this.CurrentJobTaskType = typeInfo;
        }

        /// <summary>
        /// Command handler for the list: it applies the chosen entry, which a null parameter would
        /// make throw in the setter, and then closes the list.
        /// </summary>
        private void OnJobTaskTypeSelectedCommand(BackupTypeInfo type)
        {
            this.CurrentJobTaskType = type;
            this.IsOpen = false;
        }

        private void OnClick()
        {
            // Only opens the list; closing happens when an entry is chosen through
            // JobTaskTypeSelectedCommand.
            IsOpen = true;
        }
        #endregion
        #region [ INotifyPropertyChanged methods ]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers; derived classes
        /// can override it.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
