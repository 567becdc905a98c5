using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FolderScannerEngineLib
{
    /// <summary>
    /// What a scan looks for and where. Each field is 1 (on) or 0 (off).
    /// </summary>
    public struct _tagScanSetting
    {
        public int bScanRemovableHardDisc;
        public int bScanRemovable;
        public int bScanNetwork;
        public int bAddWindowsLibrary;
        public int bIgnoreSmallFiles;
        public int bNeedScanDocument;
        public int bNeedScanImage;
        public int bNeedScanMusic;
        public int bNeedScanVideo;
    }

    /// <summary>
    /// Finds, in the background, the folders that hold photo, video, music or document files.
    /// </summary>
    public interface IPathScanner
    {
        void InitializeEX(ref _tagScanSetting setting);

        void SetNumMultimediaFileThreshold(int count);

        void StartScanning();

        void StopScanning();

        bool IsScanning();

        /// <summary>
        /// Progress of the running or last scan, from 0 to 1000 (done).
        /// </summary>
        int GetCurrentProgressValue();

        /// <summary>
        /// The folders found by the last scan, as a string array; none when it was stopped.
        /// </summary>
        object GetFoundMultimediaPaths();
    }

    /// <summary>
    /// Scans the given folders, or else the user's profile folders and drives, for the folders
    /// holding files of the chosen categories. A found folder holds all below it, so nothing
    /// below it is looked at. The files of the chosen categories lying right in a scanned
    /// folder are found one by one, so that one such file does not take in the whole profile
    /// or drive.
    /// </summary>
    public class PathScanner : IPathScanner
    {
        private const int MaxProgress = 1000;
        private const long SmallFileSize = 10 * 1024;

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".heic", ".webp", ".raw", ".cr2", ".nef" };
        private static readonly string[] VideoExtensions = { ".mp4", ".avi", ".mov", ".wmv", ".mkv", ".mpg", ".mpeg", ".m4v", ".3gp", ".flv" };
        private static readonly string[] MusicExtensions = { ".mp3", ".wma", ".wav", ".flac", ".aac", ".m4a", ".ogg" };
        private static readonly string[] DocumentExtensions = { ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".pdf", ".txt", ".rtf", ".odt", ".ods", ".odp" };

        private readonly string[] roots;
        private readonly object lockObj = new object();
        private _tagScanSetting setting;
        private int threshold = 1;
        private volatile int progress;
        private volatile bool isScanning;
        private volatile bool stopRequested;
        private string[] foundPaths = new string[0];
        private Thread worker;

        /// <param name="roots">The folders to scan; none scans the user's folders and drives.</param>
        public PathScanner(params string[] roots)
        {
            this.roots = roots;
        }

        public void InitializeEX(ref _tagScanSetting setting)
        {
            this.setting = setting;
        }

        public void SetNumMultimediaFileThreshold(int count)
        {
            threshold = Math.Max(1, count);
        }

        public void StartScanning()
        {
            StopScanning();
            lock (lockObj)
            {
                progress = 0;
                stopRequested = false;
                isScanning = true;
                worker = new Thread(Scan) { IsBackground = true, Name = "PathScanner" };
                worker.Start();
            }
        }

        public void StopScanning()
        {
            Thread running;
            lock (lockObj)
            {
                stopRequested = true;
                running = worker;
                worker = null;
            }

            if (running != null)
            {
                running.Join();
            }

            // A scan that was stopped reports no folders.
            lock (lockObj)
            {
                foundPaths = new string[0];
            }
        }

        public bool IsScanning()
        {
            return isScanning;
        }

        public int GetCurrentProgressValue()
        {
            return progress;
        }

        public object GetFoundMultimediaPaths()
        {
            lock (lockObj)
            {
                return foundPaths.ToArray();
            }
        }

        private void Scan()
        {
            try
            {
                var extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (setting.bNeedScanImage != 0) extensions.UnionWith(ImageExtensions);
                if (setting.bNeedScanVideo != 0) extensions.UnionWith(VideoExtensions);
                if (setting.bNeedScanMusic != 0) extensions.UnionWith(MusicExtensions);
                if (setting.bNeedScanDocument != 0) extensions.UnionWith(DocumentExtensions);

                // The work is split into each root's own files and each of its top folders, so
                // progress moves as these parts are done.
                var parts = new List<KeyValuePair<string, bool>>();
                foreach (string root in GetRoots())
                {
                    parts.Add(new KeyValuePair<string, bool>(root, true));
                    parts.AddRange(GetSubFolders(root).Select(i => new KeyValuePair<string, bool>(i, false)));
                }

                var found = new List<string>();
                for (int i = 0; i < parts.Count && !stopRequested && extensions.Count > 0; i++)
                {
                    if (parts[i].Value)
                    {
                        List<string> files = GetFiles(parts[i].Key, extensions);
                        if (files.Count >= threshold)
                        {
                            found.AddRange(files);
                        }
                    }
                    else
                    {
                        var folders = new Stack<string>();
                        folders.Push(parts[i].Key);
                        while (folders.Count > 0 && !stopRequested)
                        {
                            string folder = folders.Pop();
                            if (GetFiles(folder, extensions).Count >= threshold)
                            {
                                found.Add(folder);
                                continue;
                            }

                            foreach (string sub in GetSubFolders(folder))
                            {
                                folders.Push(sub);
                            }
                        }
                    }

                    progress = (i + 1) * (MaxProgress - 1) / parts.Count;
                }

                lock (lockObj)
                {
                    if (!stopRequested)
                    {
                        foundPaths = found.OrderBy(i => i, StringComparer.OrdinalIgnoreCase).ToArray();
                        progress = MaxProgress;
                    }
                }
            }
            finally
            {
                isScanning = false;
            }
        }

        private IEnumerable<string> GetRoots()
        {
            var result = new List<string>();
            if (roots != null && roots.Length > 0)
            {
                result.AddRange(roots.Where(Directory.Exists).Select(Normalize));
                return RemoveNested(result);
            }

            if (setting.bAddWindowsLibrary != 0)
            {
                foreach (var folder in new[] { Environment.SpecialFolder.UserProfile, Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyMusic, Environment.SpecialFolder.MyVideos, Environment.SpecialFolder.Desktop })
                {
                    string path = Environment.GetFolderPath(folder);
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        result.Add(path);
                    }
                }
            }

            // The system drive is left to the profile folders above; the other drives are
            // scanned whole.
            string systemDrive = Path.GetPathRoot(Environment.SystemDirectory);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                bool isWanted = drive.DriveType == DriveType.Fixed
                    || (drive.DriveType == DriveType.Removable && (setting.bScanRemovable != 0 || setting.bScanRemovableHardDisc != 0))
                    || (drive.DriveType == DriveType.Network && setting.bScanNetwork != 0);
                if (isWanted && drive.IsReady && !string.Equals(drive.Name, systemDrive, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(drive.RootDirectory.FullName);
                }
            }

            return RemoveNested(result);
        }

        private List<string> GetFiles(string folder, HashSet<string> extensions)
        {
            try
            {
                return new DirectoryInfo(folder).EnumerateFiles()
                    .Where(i => extensions.Contains(i.Extension) && (setting.bIgnoreSmallFiles == 0 || i.Length >= SmallFileSize))
                    .Select(i => i.FullName)
                    .ToList();
            }
            catch (Exception)
            {
                // A folder that cannot be read holds nothing found.
                return new List<string>();
            }
        }

        /// <summary>
        /// Sub folders a user keeps data in: hidden, system and linked folders are skipped.
        /// </summary>
        private static IEnumerable<string> GetSubFolders(string folder)
        {
            try
            {
                return new DirectoryInfo(folder).EnumerateDirectories()
                    .Where(i => (i.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) == 0)
                    .Select(i => i.FullName)
                    .ToList();
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// The full path without a trailing separator (a drive root keeps its own).
        /// </summary>
        internal static string Normalize(string path)
        {
            string fullPath = Path.GetFullPath(path);
            string root = Path.GetPathRoot(fullPath);
            return fullPath.Length > root.Length ? fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : fullPath;
        }

        private static string[] RemoveNested(IEnumerable<string> paths)
        {
            var kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in paths.OrderBy(i => i.Length))
            {
                bool isNested = false;
                for (string parent = Path.GetDirectoryName(path); !string.IsNullOrEmpty(parent); parent = Path.GetDirectoryName(parent))
                {
                    if (kept.Contains(parent))
                    {
                        isNested = true;
                        break;
                    }
                }

                if (!isNested)
                {
                    kept.Add(path);
                }
            }

            return kept.OrderBy(i => i, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
