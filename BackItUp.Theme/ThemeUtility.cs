using System.Globalization;

namespace BackItUp.Theme
{
    public static class ThemeUtility
    {
        private static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// The size in the largest unit that keeps it at 1 or more, e.g. "1.5 GB".
        /// </summary>
        public static string GetStringForSizeInHighestUnit(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return (unit == 0 ? size.ToString("0", CultureInfo.CurrentCulture) : size.ToString("0.##", CultureInfo.CurrentCulture)) + " " + Units[unit];
        }
    }
}
