/*
 * Bindable description of a file category (photo, video, music or document). It holds display
 * text, display and selection flags, three images, a capacity figure and counted file totals. Each
 * setter raises change notification for its own property, except Capacity, which is announced
 * separately through RefreshCapacity so a caller can set it and announce it later. Title mirrors
 * Name, and FormattedFileSize renders the byte count as a readable size that is blank at zero.
 * Reset clears the counted totals, content text and capacity.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;
using Utilities.Extensions;

namespace BackItUp.Modules.Backup.Model
{
    public class CategoryInfo : NotificationObject
    {
        #region Public Properties
        /// <summary>
        /// Read-only alias of Name that raises no notification of its own, so bindings to Title are
        /// not refreshed when Name changes.
        /// </summary>
        public String Title
        {
            get
            {
                return this.Name;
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

        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        public bool IsDisplay
        {
            get
            {
                return isDisplay;
            }
            set
            {
                isDisplay = value;
                RaisePropertyChanged("IsDisplay");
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

        public CategoryType Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
                RaisePropertyChanged("Category");
            }
        }

        public ImageSource CheckedImage
        {
            get
            {
                return checkedImage;
            }
            set
            {
                checkedImage = value;
                RaisePropertyChanged("CheckedImage");
            }
        }

        public ImageSource NormalImage
        {
            get
            {
                return normalImage;
            }
            set
            {
                normalImage = value;
                RaisePropertyChanged("NormalImage");
            }
        }

        public ImageSource HoverImage
        {
            get
            {
                return hoverImage;
            }
            set
            {
                hoverImage = value;
                RaisePropertyChanged("HoverImage");
            }
        }

        public double Capacity
        {
            get
            {
                return capacity;
            }
            // Raises nothing; call RefreshCapacity after setting so bindings pick up the new
            // value.
            set
            {
                capacity = value;
            }
        }

        public String CategoryContent
        {
            get
            {
                return categoryContent;
            }
            set
            {
                categoryContent = value;
                RaisePropertyChanged("CategoryContent");
            }
        }

        public Int64 TotalFileCount
        {
            get
            {
                return totalFileCount;
            }
            set
            {
                totalFileCount = value;
                RaisePropertyChanged("TotalFileCount");                
            }
        }

        public Int64 FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
                RaisePropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// Derived from fileSize but not announced when FileSize changes, so bindings to it refresh
        /// only if something else notifies them.
        /// </summary>
        public String FormattedFileSize
        {
            get
            {
                // Zero bytes shows as blank text rather than a zero size.
                if (fileSize == 0)
                {
                    return String.Empty;
                }

                return fileSize.ToFileSize();
            }
        }

        public enum CategoryType
        {
            /// <summary>
            /// Unknown comes first, so it is the default value of an unset category field.
            /// </summary>
            Unknown, Photo, Video, Music, Document
        }

        #endregion

        #region Private members
        private String name = String.Empty;
        private String description = String.Empty;
        private CategoryType category;
        /// <summary>
        /// New categories start displayed and checked.
        /// </summary>
        private bool isDisplay = true;
        private bool isChecked = true;
        private String categoryContent = String.Empty;

        private ImageSource checkedImage;
        private ImageSource normalImage;
        private ImageSource hoverImage;
        private double capacity;        

        private long totalFileCount;
        private long fileSize;
        #endregion

        #region Ctor
        public CategoryInfo()
            : base()
        {

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Name, description, flags and images are kept. Capacity goes back to zero without a
        /// notification until RefreshCapacity is called.
        /// </summary>
        public void Reset()
        {
            FileSize = 0;
            TotalFileCount = 0;
            CategoryContent = String.Empty;
            Capacity = 0;
        }

        public void RefreshCapacity()
        {
            RaisePropertyChanged("Capacity");            
        }
        #endregion
    }
}
