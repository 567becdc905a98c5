/*
 * Multi-value WPF converter that turns two boolean loading flags into the visibility of a loading
 * icon. Convert picks its behaviour from the converter parameter as a string. Only
 * "IconVisibility" is handled, and any other parameter returns null. The icon is visible when
 * either flag is true. It stays collapsed when neither is true, when the binding supplies a value
 * count other than two, or when either value is not a bool. ConvertBack throws, so the binding can
 * only run one way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BackItUp.Modules.Backup.Converter
{
    public class AutoLoadingConverter : IMultiValueConverter 
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToString turns a null parameter into an empty string, so a missing parameter
            // falls to the default case.
            var strParameter = System.Convert.ToString(parameter);

            object retVal = null;

            switch(strParameter)
            {
                case "IconVisibility":
                    retVal = GetLoadingImageVisibility(values);
                    break;
                default: break;
            }

            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private Visibility GetLoadingImageVisibility(object[] values)
        {
            Visibility retVal = Visibility.Collapsed;

            if (values.Count() != 2)
            {
                /*2 parameters are needed: IsLoading and IsLoadingFile*/
                return retVal;
            }
            if (values[0] is bool && values[1] is bool)
            {
                bool isLoading = (bool)values[0];
                bool isloadingFile = (bool)values[1];

                if (isLoading || isloadingFile)
                {
                    retVal = Visibility.Visible;
                }

            }
            return retVal;
        }
        #endregion
    }
}
