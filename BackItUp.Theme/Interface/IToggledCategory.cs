namespace BackItUp.Theme.Interface
{
    /// <summary>
    /// Marks a tile that can be checked in a list of categories.
    /// </summary>
    public interface IToggledCategory
    {
    }
}
