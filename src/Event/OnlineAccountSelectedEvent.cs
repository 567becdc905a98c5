/*
 * Prism aggregator event whose arguments carry a chosen online storage target together with an
 * email string for subscribers.
 */
using System;
using Microsoft.Practices.Prism.Events;

using BIU = BIUCore;

namespace BackItUp.Modules.Backup.Event
{
    public class OnlineAccountSelectedEventArgs : EventArgs
    {
        public BIU.Models.OnlineTarget OnlineTarget { get; set; }

        public String Email { get; set; }
    }

    public class OnlineAccountSelectedEvent : CompositePresentationEvent<OnlineAccountSelectedEventArgs>
    {
    }
}
