using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BackItUp.Theme.Common
{
    /// <summary>
    /// Gives the opposite of a bool; bound to a Visibility, true collapses and false shows.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isTrue = value is bool && (bool)value;
            if (targetType == typeof(Visibility))
            {
                return isTrue ? Visibility.Collapsed : Visibility.Visible;
            }
            return !isTrue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
