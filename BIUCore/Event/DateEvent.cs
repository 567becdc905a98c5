/*
 * Adding the first handler records today's date and starts a timer whose first tick comes one
 * minute later. Each tick passes today to CheckDate, which compares it with the last date seen
 * while holding the lock and then calls the handlers outside it. Removing the last handler
 * disposes the timer. Adding a handler after that records today again, so a date change while no
 * handler was added is never reported.
 */
using System;
using System.Threading;

namespace BIUCore.Event
{
    public partial class DateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises DateEventArgs to its handlers when the date changes. A timer looks once a minute
    /// while any handler is added.
    /// </summary>
    public partial class DateEvent
    {
        private static readonly DateEvent sharedInstance = new DateEvent();
        private readonly object sync = new object();
        private EventHandler handlers;
        private Timer timer;
        private DateTime lastDate;

        public static DateEvent SharedInstance
        {
            get { return sharedInstance; }
        }

        public void addEventHandler(EventHandler handler)
        {
            lock (this.sync)
            {
                this.handlers += handler;
                if (this.timer == null)
                {
                    // lastDate is set only when the timer starts, not for each handler added.
                    this.lastDate = DateTime.Today;
                    this.timer = new Timer(this.OnTick, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
                }
            }
        }

        public void removeEventHandler(EventHandler handler)
        {
            lock (this.sync)
            {
                this.handlers -= handler;
                // handlers becomes null only after every added handler has been removed; removing
                // one that was never added leaves the list as it was.
                if (this.handlers == null && this.timer != null)
                {
                    this.timer.Dispose();
                    this.timer = null;
                }
            }
        }

        private void OnTick(object state)
        {
            this.CheckDate(DateTime.Today);
        }

        /// <summary>
        /// Raises the handlers when today differs from the date last seen.
        /// </summary>
        internal void CheckDate(DateTime today)
        {
            EventHandler toRaise = null;
            lock (this.sync)
            {
                if (today != this.lastDate)
                {
                    this.lastDate = today;
                    // The delegate is copied inside the lock and called outside it, so a slow
                    // handler does not hold up adds or removes on other threads.
                    toRaise = this.handlers;
                }
            }

            if (toRaise != null)
            {
                toRaise(this, new DateEventArgs());
            }
        }
    }
}
