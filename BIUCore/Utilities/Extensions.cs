using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Utilities.Extensions
{
    public static class CommonExtensions
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Formats a byte count in the largest unit that keeps it at 1 or more, with up to two
        /// decimals, for example "1.5 KB" or "12.34 GB".
        /// </summary>
        public static string ToFileSize(this long size)
        {
            int unit;
            double value = Scale(size, out unit);
            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + SizeUnits[unit];
        }

        /// <summary>
        /// Formats a byte count like ToFileSize, keeping three significant digits, for example
        /// "1.23 GB", "15 GB" or "123 MB".
        /// </summary>
        public static string ToFileSizeWithValidNumber(this double size)
        {
            int unit;
            double value = Scale(size, out unit);
            int decimals = value < 10 ? 2 : (value < 100 ? 1 : 0);
            string format = decimals == 0 ? "0" : "0." + new string('#', decimals);
            return Math.Round(value, decimals).ToString(format, CultureInfo.CurrentCulture) + " " + SizeUnits[unit];
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        private static double Scale(double size, out int unit)
        {
            unit = 0;
            while (Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size;
        }
    }
}
