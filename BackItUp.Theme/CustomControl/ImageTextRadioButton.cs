using System.Windows.Controls;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// A radio button used as a switch between the pages of a step.
    /// </summary>
    public class ImageTextRadioButton : RadioButton
    {
    }
}
