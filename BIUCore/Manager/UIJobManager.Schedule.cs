using System;
using System.Linq;
using System.Threading;
using BIUCore.Models;

namespace BIUCore.Manager
{
    /// <summary>
    /// Runs the active plans at their scheduled times: every half minute, a plan whose last
    /// scheduled time is later than its last run (or its creation) is started.
    /// </summary>
    public partial class UIJobManager
    {
        private static readonly TimeSpan ScheduleInterval = TimeSpan.FromSeconds(30);
        private Timer scheduleTimer;

        private void StartSchedule()
        {
            this.scheduleTimer = new Timer(state => this.RunDueJobs(DateTime.Now), null, ScheduleInterval, ScheduleInterval);
        }

        private void StopSchedule()
        {
            this.scheduleTimer.Dispose();
        }

        internal void RunDueJobs(DateTime now)
        {
            foreach (BackupJob job in this.BackupJobList.Where(j => j.IsActived))
            {
                DateTime? scheduled = GetLastScheduledTime(job.JobScheduleOption, now);
                if (scheduled.HasValue && scheduled.Value > job.LastRunTime && scheduled.Value > job.CreateTime)
                {
                    this.ForceStart(job);
                }
            }
        }

        /// <summary>
        /// The latest time at or before now the schedule names; null for a plan run by hand or
        /// continuously.
        /// </summary>
        private static DateTime? GetLastScheduledTime(JobScheduleOption option, DateTime now)
        {
            if (option == null)
            {
                return null;
            }

            switch (option.ScheduleType)
            {
                case JobScheduleType.Daily:
                    if (option.Daily == null)
                    {
                        return null;
                    }

                    DateTime daily = now.Date + option.Daily.StartTime.TimeOfDay;
                    return daily <= now ? daily : daily.AddDays(-1);
                case JobScheduleType.Weekly:
                    if (option.Weekly == null)
                    {
                        return null;
                    }

                    DateTime weekly = now.Date.AddDays(-(((int)now.DayOfWeek - (int)option.Weekly.DayOfWeek + 7) % 7)) + option.Weekly.StartTime.TimeOfDay;
                    return weekly <= now ? weekly : weekly.AddDays(-7);
                case JobScheduleType.Monthly:
                    if (option.Monthly == null)
                    {
                        return null;
                    }

                    DateTime monthly = GetMonthlyTime(option.Monthly, now.Year, now.Month);
                    if (monthly > now)
                    {
                        DateTime previous = now.AddMonths(-1);
                        monthly = GetMonthlyTime(option.Monthly, previous.Year, previous.Month);
                    }

                    return monthly;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The monthly time in the given month: the Nth day (-1 the last, a day past the month's
        /// end its last day), or the Nth (or last) given weekday.
        /// </summary>
        private static DateTime GetMonthlyTime(ScheduleMonthly monthly, int year, int month)
        {
            int daysInMonth = DateTime.DaysInMonth(year, month);
            int day;
            if (monthly.MonthlyMode == MonthlyMode.DayMode)
            {
                day = monthly.NthDayOfMonth < 0 || monthly.NthDayOfMonth > daysInMonth ? daysInMonth : Math.Max(1, monthly.NthDayOfMonth);
            }
            else
            {
                int first = 1 + (((int)monthly.DayOfWeek - (int)new DateTime(year, month, 1).DayOfWeek + 7) % 7);
                day = first + (7 * ((int)monthly.NthWeekOfMonth - 1));
                if (monthly.NthWeekOfMonth == WeekOfMonth.Last || day > daysInMonth)
                {
                    day = first + (7 * ((daysInMonth - first) / 7));
                }
            }

            return new DateTime(year, month, day) + monthly.StartTime.TimeOfDay;
        }
    }
}
