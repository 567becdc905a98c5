using BackItUp.Theme.CustomControl;

namespace BackItUp.Theme
{
    /// <summary>
    /// Shows a task dialog and answers true for the first button, false for the second and null for the
    /// third or when the dialog is closed without a button.
    /// </summary>
    public static class TaskDialogHelper
    {
        public static bool? ShowTaskDialog(string title, string content, string button1, string button2 = null, string button3 = null)
        {
            WindowTaskDialog dialog = null;
            return ShowTaskDialog(title, content, button1, button2, button3, ref dialog);
        }

        /// <summary>
        /// Shows the dialog with a check box whose state is passed in and handed back through isChecked.
        /// </summary>
        public static bool? ShowTaskDialog(string title, string content, string button1, string button2, string button3, int defaultButton, bool showCheckBox, ref bool isChecked)
        {
            var dialog = new WindowTaskDialog(title, content, button1, button2, button3, defaultButton, showCheckBox, isChecked);
            bool? result = Show(dialog);
            if (showCheckBox)
            {
                isChecked = dialog.IsChecked;
            }
            return result;
        }

        /// <summary>
        /// Shows the dialog and hands it out through <paramref name="dialog"/> first, so that it can be closed from elsewhere while it is open.
        /// </summary>
        public static bool? ShowTaskDialog(string title, string content, string button1, string button2, string button3, ref WindowTaskDialog dialog)
        {
            dialog = new WindowTaskDialog(title, content, button1, button2, button3, (int)CustomTaskDialog.CustomTaskButtons.Button1, false, false);
            return Show(dialog);
        }

        private static bool? Show(WindowTaskDialog dialog)
        {
            dialog.ShowDialog();
            switch (dialog.ClickedButton)
            {
                case CustomTaskDialog.CustomTaskButtons.Button1:
                    return true;
                case CustomTaskDialog.CustomTaskButtons.Button2:
                    return false;
                default:
                    return null;
            }
        }
    }
}
