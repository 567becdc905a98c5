/*
 * Declares the handler delegate for OnlineStorgeUINotificationEventArgs notifications, taking the
 * sender object and the event arguments.
 */
using BIUCore.Event;
using Microsoft.Practices.Prism.Events;
using BackItUp.Modules.Backup.Controls.ODDBackup;
using BIUCore.Native;

namespace BackItUp.Modules.Backup.Event
{
    public delegate void OnlineStorgeUINotificationEventHandler(object sender, OnlineStorgeUINotificationEventArgs args);

}
