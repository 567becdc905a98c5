/*
 * Prism aggregator event whose arguments pass a JobTask.JobTaskType value from publisher to
 * subscribers.
 */
using System;
using Microsoft.Practices.Prism.Events;
using BackItUp.Modules.Backup.Model;

namespace BackItUp.Modules.Backup.Event
{
    public class TypeSelectedEventArgs : System.EventArgs
    {
        public JobTask.JobTaskType JobTaskType { get; set; }
    }


    public class TypeSelectedEvent : CompositePresentationEvent<TypeSelectedEventArgs>
    {
    }
}
