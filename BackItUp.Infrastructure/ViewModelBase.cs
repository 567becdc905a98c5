using System.Collections.Generic;
using System.Windows;
using BackItUp.Infrastructure.Navigation;
using Microsoft.Practices.Prism.ViewModel;

namespace BackItUp.Infrastructure
{
    /// <summary>
    /// Base of the view models: property change notification, the view's Loaded/Unloaded, the navigation parameters
    /// the view was opened with, and the default can-execute of the commands.
    /// </summary>
    public partial class ViewModelBase : NotificationObject
    {
        /// <summary>
        /// The parameters of the navigation that opened the view; empty until OnNavigatedTo sets them.
        /// </summary>
        protected NavigationParameters complexParamObject = new NavigationParameters();

        public NavigationParameters ComplexParamObject
        {
            get { return this.complexParamObject; }
            set { this.complexParamObject = value; }
        }

        /// <summary>
        /// Called by the view when it is loaded; the view models override it to fill themselves.
        /// </summary>
        public virtual void Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called by the view when it is unloaded; the view models override it to let go of what they hold.
        /// </summary>
        public virtual void Unloaded(object sender, RoutedEventArgs e)
        {
        }

        protected bool CanExcute()
        {
            return true;
        }

        protected bool CanExcute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; returns whether it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
