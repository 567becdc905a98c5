using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BIUCore.Models;
using Microsoft.Practices.Prism.Events;

namespace BackItUp.Infrastructure.Events
{
    /// <summary>
    /// Published by a view model when its view is shown, with itself as the payload.
    /// </summary>
    public partial class CurrentViewUpdatedEvent : CompositePresentationEvent<IViewInfo>
    {
    }

    /// <summary>
    /// Published when the state of a plan changed as the user sees it (e.g. the default plan); the event carries the plan.
    /// </summary>
    public partial class UIJobStatusChangedEvent : CompositePresentationEvent<UIJobStatusChangedEvent>
    {
        public BackupJob Job { get; set; }
    }

    /// <summary>
    /// Published when a backup target (a drive, a disc, an online account) was chosen.
    /// </summary>
    public partial class BackupTargetSelectedEvent : CompositePresentationEvent<BackupTargetSelectedEventArgs>
    {
    }

    public partial class BackupTargetSelectedEventArgs
    {
        public JobTarget JobTarget { get; set; }

        public BackupTargetDeviceInfo BackupTargetDeviceInfo { get; set; }
    }
}
