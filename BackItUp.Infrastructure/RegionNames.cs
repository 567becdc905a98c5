namespace BackItUp.Infrastructure
{
    public static partial class RegionNames
    {
        /// <summary>
        /// The region of the shell that shows the current page.
        /// </summary>
        public const string MainRegion = "MainRegion";
    }
}
