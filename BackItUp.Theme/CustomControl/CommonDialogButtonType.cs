namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// The button a common dialog was closed with.
    /// </summary>
    public enum CommonDialogButtonType
    {
        OK,
        Cancel
    }
}
