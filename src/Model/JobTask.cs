/*
 * Bindable entry for one job kind in a toggled category list. It carries its JobTaskType,
 * introduction and description texts, an optional online target, four image states and a checked
 * flag that starts true. Every setter except OnlineTarget raises change notification for its own
 * property. A static helper maps a core JobType and a copy-backup flag to a JobTaskType.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;
using BackItUp.Theme.Interface;
using BIU = BIUCore;

namespace BackItUp.Modules.Backup.Model
{
    public class JobTask : NotificationObject, IToggledCategory
    {
        #region Public members
        public enum JobTaskType
        {
            /// <summary>
            /// Online is zero, so a task whose Type was never set reads as Online.
            /// </summary>
            Online = 0, 
            Snapshot,
            Copy,
            Sync,
            Mobile
        }

        public JobTaskType Type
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

        public String Introduction
        {
            get
            {
                return introduction;
            }
            set
            {
                introduction = value;
                RaisePropertyChanged("Introduction");
            }
        }

        /// <summary>
        /// The setter accepts any IList and replaces the list made by the field initializer.
        /// </summary>
        public IList<String> Descriptions
        {
            get
            {
                return descriptions;
            }
            set
            {
                descriptions = value;
                RaisePropertyChanged("Descriptions");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike the other properties.
        /// </summary>
        public BIU.Models.OnlineTarget OnlineTarget { get; set; }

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
        #endregion

        #region Private Members
        private JobTaskType type;
        private String introduction = String.Empty;
        private IList<String> descriptions = new List<String>();
        private String name = String.Empty;
        private String extraInfo = String.Empty;

        private ImageSource image;
        private ImageSource imageChecked;
        private ImageSource imageHover;
        private ImageSource icon;

        /// <summary>
        /// Tasks start checked.
        /// </summary>
        private bool isChecked = true;
        #endregion

        #region Ctor
        public JobTask()
        {
        }

        /// <summary>
        /// Appends to the List created by the field initializer, which is why the cast holds here.
        /// Reaching the list through the getter raises no notification, and a null argument makes
        /// AddRange throw an ArgumentNullException.
        /// </summary>
        public JobTask(IList<String> descriptions)
        {
            ((List<String>)Descriptions).AddRange(descriptions);            
        }
        #endregion

        #region Public method
        /// <summary>
        /// Sync and Mobile map directly. Backup and Snapshot both map to Copy when isCopyBackup is
        /// true and to Snapshot otherwise, so the core type alone does not decide. Any other job
        /// type falls back to Copy, and Online is never produced. Example: JobType.Snapshot with
        /// isCopyBackup true gives Copy.
        /// </summary>
        public static JobTaskType JobTypeToJobTaskType(BIU.Models.JobType jobType, bool isCopyBackup)
        {
            JobTaskType tmp = JobTaskType.Copy;

            switch (jobType)
            {
                case BIU.Models.JobType.Sync:
                    {
                        tmp = JobTaskType.Sync;
                        break;
                    }
                case BIU.Models.JobType.Mobile:
                    {
                        tmp = JobTaskType.Mobile;
                        break;
                    }
                case BIU.Models.JobType.Backup:
                case BIU.Models.JobType.Snapshot:
                    {
                        if (isCopyBackup)
                        {
                            tmp = JobTaskType.Copy;                            
                        }
                        else
                        {
                            tmp = JobTaskType.Snapshot;
                        }
                        break;
                    }
            }

            return tmp;
        }
        #endregion
    }
}
