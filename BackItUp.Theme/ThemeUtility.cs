using Utilities.Extensions;

namespace BackItUp.Theme
{
    public static class ThemeUtility
    {
        /// <summary>
        /// The size in the largest unit that keeps it at 1 or more, e.g. "1.5 GB".
        /// </summary>
        public static string GetStringForSizeInHighestUnit(long bytes)
        {
            return bytes.ToFileSize();
        }
    }
}
