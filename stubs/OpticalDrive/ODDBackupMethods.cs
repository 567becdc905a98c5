// Stand-in for the disc-recording library: each recorder is a drive letter backed by a folder, as the
// setting "ODD_Drives" lists them ("R=C:\Discs\R|S=D:\Discs\S"; unset, one recorder R: on "OpticalDisc" in
// the data folder). The folder existing means a disc is in the drive, its files are the disc's content, and
// erasing, quick or full, empties it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BIUCore.Util;
using Utilities;

namespace BIUCore.Native
{
    public enum EraseMode
    {
        MINUTE = 0,
        FULL = 1
    }

    public static class ODDBackupMethods
    {
        public const string DrivesSetting = "ODD_Drives";

        // The pace the time estimate of an erase assumes.
        private const long EraseBytesPerSecond = 64L * 1024 * 1024;

        private static readonly object sync = new object();
        private static char currentDrive;

        /// <summary>
        /// Fills devices with the recorders, at most capacity of them, and returns how many.
        /// </summary>
        public static int GetDevices(DeviceInfo[] devices, int capacity)
        {
            List<DeviceInfo> recorders = ReadRecorders();
            int count = Math.Min(Math.Min(capacity, devices.Length), recorders.Count);
            for (int i = 0; i < count; i++)
            {
                devices[i] = recorders[i];
            }

            return count;
        }

        /// <summary>
        /// Makes the recorder the one that later erases and burns use.
        /// </summary>
        public static bool SetCurrentDevice(ref DeviceInfo device)
        {
            if (device == null)
            {
                return false;
            }

            return SelectDevice(device.Drive);
        }

        /// <summary>
        /// Makes the recorder with this drive letter the current one; false when there is none.
        /// </summary>
        public static bool SelectDevice(char drive)
        {
            if (FindFolder(drive) == null)
            {
                return false;
            }

            lock (sync)
            {
                currentDrive = char.ToUpperInvariant(drive);
            }

            return true;
        }

        /// <summary>
        /// The folder of the disc in the current recorder (the first one when none was chosen), or
        /// null when that recorder holds no disc or there is no recorder.
        /// </summary>
        public static string GetDiscFolder()
        {
            string folder = GetCurrentFolder();
            return folder != null && Directory.Exists(folder) ? folder : null;
        }

        /// <summary>
        /// Writes the files and folders under sourceFolder onto the disc in the current recorder.
        /// </summary>
        public static void Burn(string sourceFolder)
        {
            string disc = GetDiscFolder();
            if (disc == null)
            {
                throw new IOException("No disc in the recorder.");
            }

            foreach (string directory in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(disc, directory.Substring(sourceFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
            }

            foreach (string file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(disc, file.Substring(sourceFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), true);
            }
        }

        /// <summary>
        /// Seconds that erasing the disc in the current recorder takes: one, and one more for each
        /// EraseBytesPerSecond of content.
        /// </summary>
        public static int GetEraseTime(EraseMode mode)
        {
            string disc = GetDiscFolder();
            long bytes = disc == null ? 0 : DirectoryUtil.GetSize(disc);
            return 1 + (int)(bytes / EraseBytesPerSecond);
        }

        /// <summary>
        /// Erases the disc in the current recorder: afterwards it holds nothing. False when there is no disc.
        /// </summary>
        public static bool EraseRW(EraseMode mode)
        {
            string disc = GetDiscFolder();
            if (disc == null)
            {
                return false;
            }

            foreach (string directory in Directory.GetDirectories(disc))
            {
                Directory.Delete(directory, true);
            }

            foreach (string file in Directory.GetFiles(disc))
            {
                File.Delete(file);
            }

            return true;
        }

        // The current recorder's folder, the first recorder's when none was chosen or it is gone.
        private static string GetCurrentFolder()
        {
            char drive;
            lock (sync)
            {
                drive = currentDrive;
            }

            List<KeyValuePair<char, string>> recorders = ReadRecorderFolders();
            KeyValuePair<char, string> recorder = recorders.FirstOrDefault(r => r.Key == drive);
            return recorder.Value ?? recorders.FirstOrDefault().Value;
        }

        private static string FindFolder(char drive)
        {
            return ReadRecorderFolders().FirstOrDefault(r => r.Key == char.ToUpperInvariant(drive)).Value;
        }

        private static List<DeviceInfo> ReadRecorders()
        {
            return ReadRecorderFolders().Select((r, i) => new DeviceInfo
            {
                Id = (uint)i,
                Drive = r.Key,
                Name = "Optical drive (" + r.Key + ":)"
            }).ToList();
        }

        // The entries "letter=folder" of the setting.
        private static List<KeyValuePair<char, string>> ReadRecorderFolders()
        {
            string drives = AppSettings.Instance.GetString(DrivesSetting, "R=" + Path.Combine(AppDataFolder.Current, "OpticalDisc"));
            return drives.Split('|')
                         .Select(entry => entry.Split(new[] { '=' }, 2))
                         .Where(f => f.Length == 2 && f[0].Trim().Length == 1 && char.IsLetter(f[0].Trim()[0]) && f[1].Trim().Length > 0)
                         .Select(f => new KeyValuePair<char, string>(char.ToUpperInvariant(f[0].Trim()[0]), f[1].Trim()))
                         .ToList();
        }
    }
}
