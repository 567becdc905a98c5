using System;

namespace BackItUp.Infrastructure.Extensions
{
    public static partial class JobExtension
    {
        /// <summary>
        /// How often the remaining time on screen is written again: the larger the time, the
        /// less often.
        /// </summary>
        public enum RefreshFrequencyType
        {
            TimeInhour,
            TimeInMinute,
            TimeInSecond
        }

        /// <summary>
        /// The time as h:mm:ss (5400 seconds give "1:30:00"), or empty when nothing is left;
        /// type becomes the unit of the time's largest part.
        /// </summary>
        public static string GetEstimatedTime(TimeSpan time, ref RefreshFrequencyType type)
        {
            if (time <= TimeSpan.Zero)
            {
                return string.Empty;
            }

            if (time.TotalHours >= 1)
            {
                type = RefreshFrequencyType.TimeInhour;
            }
            else if (time.TotalMinutes >= 1)
            {
                type = RefreshFrequencyType.TimeInMinute;
            }
            else
            {
                type = RefreshFrequencyType.TimeInSecond;
            }

            return string.Format("{0}:{1:mm\\:ss}", (int)time.TotalHours, time);
        }

        /// <summary>
        /// True when the text written at lastUpdateTime is older than the type allows: a minute
        /// for hours, ten seconds for minutes, one second for seconds.
        /// </summary>
        public static bool IsNeedRefreshEstimatedTimeOnUI(RefreshFrequencyType type, DateTime lastUpdateTime)
        {
            TimeSpan age = DateTime.Now - lastUpdateTime;
            switch (type)
            {
                case RefreshFrequencyType.TimeInhour:
                    return age >= TimeSpan.FromMinutes(1);
                case RefreshFrequencyType.TimeInMinute:
                    return age >= TimeSpan.FromSeconds(10);
                default:
                    return age >= TimeSpan.FromSeconds(1);
            }
        }
    }
}
