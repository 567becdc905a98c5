/*
 * A plain data holder that pairs a numeric ID and a display name with a DeviceInfo.
 */
using BIUCore.Native;
namespace BackItUp.Modules.Backup.Controls.ODDBackup
{
    public class DisplayDiscInfo
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
    }
}
