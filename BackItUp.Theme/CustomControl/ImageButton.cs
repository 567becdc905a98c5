using System.Windows.Controls;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// A target tile: a button that shows its content and, while it is the default button, the
    /// highlight of the chosen target.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
