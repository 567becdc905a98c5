// Stand-in for Prism 4's Microsoft.Practices.Prism.ViewModel.NotificationObject.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.Practices.Prism.ViewModel
{
    [Serializable]
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A null expression gives ArgumentException here and ArgumentNullException in Prism,
            // and Prism also rejects static properties.
            var memberExpression = propertyExpression?.Body as MemberExpression;
            var property = memberExpression?.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The expression is not a property access.", nameof(propertyExpression));
            }
            this.RaisePropertyChanged(property.Name);
        }
    }
}
