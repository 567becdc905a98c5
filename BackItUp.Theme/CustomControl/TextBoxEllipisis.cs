using System.Windows.Controls;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// A path box: a TextBox whose whole text is shown in its tooltip, for paths too long to fit.
    /// </summary>
    public class TextBoxEllipisis : TextBox
    {
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            this.ToolTip = string.IsNullOrEmpty(this.Text) ? null : this.Text;
        }
    }
}
