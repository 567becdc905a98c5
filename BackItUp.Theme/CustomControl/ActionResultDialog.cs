using System.Windows;
using System.Windows.Controls;
using BIUCore.Error;
using BIUCore.Models;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// Shows a plan's last result: its error code and message.
    /// </summary>
    public class ActionResultDialog : NormalWindow
    {
        public ActionResultDialog(BackupJob job)
        {
            this.Title = job.JobName;
            JobError error = job.Error;
            string text = (error == null || error.ErrorCode == ErrorCode.Common_None)
                ? ErrorCode.Common_None.ToString()
                : string.IsNullOrEmpty(error.Message) ? error.ErrorCode.ToString() : error.ErrorCode + ": " + error.Message;

            var root = new StackPanel { Margin = new Thickness(16), MaxWidth = 460 };
            root.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            var close = new Button { Content = "OK", MinWidth = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (sender, e) => this.Close();
            root.Children.Add(close);
            this.Content = root;
        }
    }
}
