using System;
using System.IO;
using BIUCore.Models;

namespace BackItUp.Infrastructure.Helper
{
    public static partial class InfrastructureUtility
    {
        /// <summary>
        /// The kind of target the drive of a path is. A UNC path is a network place. An empty path
        /// has no drive and throws ArgumentException.
        /// </summary>
        public static JobTarget GetTypeForDrive(this string path)
        {
            return ToJobTarget(GetDriveType(Path.GetPathRoot(path)));
        }

        public static JobTarget GetJobTargetFromDriveInfo(DriveInfo driveInfo)
        {
            return ToJobTarget(driveInfo.DriveType);
        }

        /// <summary>
        /// The system's type of the drive at a root such as "C:\", Network for a UNC root.
        /// </summary>
        public static DriveType GetDriveType(string root)
        {
            if (!string.IsNullOrEmpty(root) && root.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return DriveType.Network;
            }

            return new DriveInfo(root).DriveType;
        }

        private static JobTarget ToJobTarget(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return JobTarget.InternalHarddisk;
                case DriveType.Removable:
                    return JobTarget.ExternalHarddisk;
                case DriveType.Network:
                    return JobTarget.NAS;
                case DriveType.CDRom:
                    return JobTarget.OpticalDisk;
                default:
                    return JobTarget.NotSet;
            }
        }
    }
}
