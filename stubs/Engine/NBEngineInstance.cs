// Stand-in for the disk engine's drive query: the type is the one the system reports for the drive.
using System.IO;

namespace NBEngine
{
    public sealed class NBEngineInstance
    {
        private static readonly NBEngineInstance instance = new NBEngineInstance();

        private NBEngineInstance()
        {
        }

        public static NBEngineInstance Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Fixed or Removable for a disk drive, Unknown for any other kind or a drive that cannot be read.
        /// </summary>
        public DriveType GetDriverType(string driveRoot)
        {
            try
            {
                DriveType type = new DriveInfo(driveRoot).DriveType;
                if (type == DriveType.Fixed || type == DriveType.Removable)
                {
                    return type;
                }
            }
            catch (System.ArgumentException)
            {
            }

            return DriveType.Unknown;
        }
    }
}
