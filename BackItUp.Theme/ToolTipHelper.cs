using System.Windows.Controls;
using BackItUp.Theme.CustomControl;

namespace BackItUp.Theme
{
    public static class ToolTipHelper
    {
        /// <summary>
        /// A tooltip showing the application resource text of the data's key; it follows the
        /// resource when the text is loaded or changed later.
        /// </summary>
        public static object CreateTooltip(ToolTipData data)
        {
            var toolTip = new ToolTip();
            toolTip.SetResourceReference(ContentControl.ContentProperty, data.ResourceKey);
            return toolTip;
        }
    }
}
