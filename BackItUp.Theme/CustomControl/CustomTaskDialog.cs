namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// The buttons of a task dialog, numbered as TaskDialogHelper takes them.
    /// </summary>
    public static class CustomTaskDialog
    {
        public enum CustomTaskButtons
        {
            None = 0,
            Button1 = 1,
            Button2 = 2,
            Button3 = 3
        }
    }
}
