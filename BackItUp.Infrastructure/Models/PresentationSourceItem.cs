/*
 * Describes one item a user can pick: an identifying value fixed at construction, plus its display
 * title, images and flags. IsEnable and IsChecked raise change notifications through the Prism
 * NotificationObject base, so bound controls follow them. The other properties raise none, so a
 * change to them after binding is not shown.
 */
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;

namespace BackItUp.Infrastructure.Models
{
    /// <summary>
    /// One choice of a list the user picks from (schedule type, day, compression ...): its value and how it is shown.
    /// </summary>
    public partial class PresentationSourceItem : NotificationObject
    {
        private bool isChecked;
        /// <summary>
        /// Items start enabled and unchecked.
        /// </summary>
        private bool isEnable = true;

        public PresentationSourceItem(object id)
            : this(id, null)
        {
        }

        public PresentationSourceItem(object id, string title)
        {
            this.ID = id;
            this.Title = title;
        }

        public object ID { get; private set; }

        public string Title { get; set; }

        public ImageSource Image { get; set; }

        public ImageSource ImagePressed { get; set; }

        public bool IsProFeature { get; set; }

        public bool IsEnable
        {
            get { return this.isEnable; }
            set
            {
                this.isEnable = value;
                // Raised on every set, even when the value is unchanged.
                this.RaisePropertyChanged("IsEnable");
            }
        }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }

        public override string ToString()
        {
            // Returns null for an item built from the id alone.
            return this.Title;
        }
    }
}
