using System.Windows.Media;

namespace BackItUp.Theme.Interface
{
    /// <summary>
    /// A tile that can be checked in a list of categories: shown by its name and image.
    /// </summary>
    public interface IToggledCategory
    {
        string Name { get; set; }

        ImageSource Image { get; set; }

        bool IsChecked { get; set; }
    }
}
