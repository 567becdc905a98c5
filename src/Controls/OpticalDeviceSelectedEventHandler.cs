/*
 * Delegate type for handlers that receive the selected JobTarget value.
 */
using BIUCore.Models;

namespace BackItUp.Modules.Backup.Controls
{
    public delegate void OpticalDeviceSelectedEventHandler(JobTarget type);
}
