namespace BackItUp.Infrastructure.Models.PopupExtension
{
    /// <summary>
    /// The answer a popup window gives.
    /// </summary>
    public enum ResultCode
    {
        OK,
        No,
        Cancel
    }
}
