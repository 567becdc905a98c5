/*
 * Prism aggregator event whose argument object carries the selected BackupTypeInfo to subscribers.
 */
using System;
using Microsoft.Practices.Prism.Events;
using BackItUp.Modules.Backup.Model;

namespace BackItUp.Modules.Backup.Event
{
    public class BackupTypeSelectedEventArgs : EventArgs
    {
        public BackupTypeInfo BackupTypeInfo { get; set; }
    }

    public class BackupTypeSelectedEvent : CompositePresentationEvent<BackupTypeSelectedEventArgs>
    {
    }
}
