namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// What a tooltip shows: the application resource text of a key.
    /// </summary>
    public class ToolTipData
    {
        public ToolTipData(string resourceKey)
        {
            this.ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }
    }
}
