using System.Windows;
using System.Windows.Controls;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// PasswordBox.Password cannot be bound; PasswordBoxHelper.Password can, in both directions.
    /// </summary>
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        static PasswordBoxHelper()
        {
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler(OnPasswordBoxPasswordChanged));
        }

        public static string GetPassword(DependencyObject element)
        {
            return (string)element.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject element, string value)
        {
            element.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            string password = (string)e.NewValue ?? string.Empty;
            if (box != null && box.Password != password)
            {
                box.Password = password;
            }
        }

        private static void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            // Only boxes that use the attached property pass their text on; SetCurrentValue keeps the binding.
            if (box.ReadLocalValue(PasswordProperty) != DependencyProperty.UnsetValue)
            {
                box.SetCurrentValue(PasswordProperty, box.Password);
            }
        }
    }
}
