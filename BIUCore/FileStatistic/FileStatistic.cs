/*
 * Add and Reset change the lists of included and excluded paths under lockObj and call
 * StartCounting. StartCounting bumps version and, unless a count is already running, queues Count
 * on the thread pool. Count copies the lists, walks each included path with a stack, and reports
 * the totals so far about every 250 ms. At the end it counts again if version moved on, and
 * otherwise reports the totals with IsCompleted true. Dispose clears the lists and bumps version,
 * which stops a running count without a final report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FolderScannerEngineLib;

namespace FileExplorer.FileStatistic
{
    public class FileStatisticEventArgs : EventArgs
    {
        public FileStatisticEventArgs(long fileCount, long folderCount, long size, bool isCompleted)
        {
            FileCount = fileCount;
            FolderCount = folderCount;
            Size = size;
            IsCompleted = isCompleted;
        }

        public long FileCount { get; private set; }

        public long FolderCount { get; private set; }

        public long Size { get; private set; }

        /// <summary>
        /// False while counting is still going on; the numbers are then the ones so far.
        /// </summary>
        public bool IsCompleted { get; private set; }
    }

    public interface IFileStatistic : IDisposable
    {
        event EventHandler<FileStatisticEventArgs> ScanProgressChanged;

        /// <summary>
        /// Adds the paths to the count, or with isAdd false takes them out of it.
        /// </summary>
        void Add(bool isAdd, string[] paths);

        void Reset();
    }

    /// <summary>
    /// Counts the files, folders and bytes under the chosen paths on a background thread, and
    /// reports the numbers while counting and when done. A path taken out inside a chosen folder
    /// is left out of that folder's count; a folder counts itself and all folders below it.
    /// </summary>
    public class FileStatistic : IFileStatistic
    {
        /// <summary>
        /// This is in milliseconds and is checked only after each folder, so one very large folder
        /// can hold back a report.
        /// </summary>
        private const int ReportInterval = 250;

        private readonly object lockObj = new object();
        private readonly List<string> includedPaths = new List<string>();
        private readonly List<string> excludedPaths = new List<string>();
        /// <summary>
        /// This is read without the lock inside the walk, so the walk can stop as soon as the paths
        /// change.
        /// </summary>
        private volatile int version;
        /// <summary>
        /// This is guarded by lockObj and stays true from queueing until Count returns, so only one
        /// Count runs at a time.
        /// </summary>
        private bool isCounting;
        private bool isDisposed;

        public event EventHandler<FileStatisticEventArgs> ScanProgressChanged;

        public void Add(bool isAdd, string[] paths)
        {
            lock (lockObj)
            {
                foreach (string item in paths.Where(i => !string.IsNullOrEmpty(i)))
                {
                    string path = PathScanner.Normalize(item);

                    // Each entry marks where the state changes from that of the paths above it,
                    // so the path's own entries and those below it give way to the new state.
                    includedPaths.RemoveAll(i => IsSameOrUnder(i, path));
                    excludedPaths.RemoveAll(i => IsSameOrUnder(i, path));
                    // For example, after C:\A is included, excluding C:\A\B adds an exclusion.
                    // Including C:\A\B again removes that exclusion, and since C:\A already
                    // includes it, nothing is added.
                    if (IsIncluded(path) != isAdd)
                    {
                        (isAdd ? includedPaths : excludedPaths).Add(path);
                    }
                }

                // A count starts even when the call changed nothing, such as when every path was
                // empty.
                StartCounting();
            }
        }

        public void Reset()
        {
            lock (lockObj)
            {
                includedPaths.Clear();
                excludedPaths.Clear();
                StartCounting();
            }
        }

        public void Dispose()
        {
            lock (lockObj)
            {
                isDisposed = true;
                includedPaths.Clear();
                excludedPaths.Clear();
                // Bumping version makes a running Count stop its walk and, seeing isDisposed,
                // return without reporting.
                version++;
            }

            ScanProgressChanged = null;
        }

        /// <summary>
        /// Whether the nearest entry above the path includes it.
        /// </summary>
        private bool IsIncluded(string path)
        {
            // The longest matching entry is the nearest one above the path. For example, with C:\A
            // included and C:\A\B excluded, C:\A\B\C matches both, the exclusion is longer, and
            // the path is not included.
            string included = includedPaths.Where(i => IsSameOrUnder(path, i)).OrderByDescending(i => i.Length).FirstOrDefault();
            string excluded = excludedPaths.Where(i => IsSameOrUnder(path, i)).OrderByDescending(i => i.Length).FirstOrDefault();
            // A path with no included entry above it is not included.
            return included != null && (excluded == null || included.Length > excluded.Length);
        }

        private void StartCounting()
        {
            if (isDisposed)
            {
                return;
            }

            version++;
            if (!isCounting)
            {
                isCounting = true;
                ThreadPool.QueueUserWorkItem(_ => Count());
            }
        }

        private void Count()
        {
            while (true)
            {
                int countingVersion;
                string[] included;
                HashSet<string> excluded;
                lock (lockObj)
                {
                    countingVersion = version;
                    // The walk uses copies, so it runs without the lock and an Add made meanwhile
                    // only bumps version.
                    included = includedPaths.ToArray();
                    // An excluded entry is skipped, and so is everything below it, since an
                    // excluded folder is never pushed.
                    excluded = new HashSet<string>(excludedPaths, StringComparer.OrdinalIgnoreCase);
                }

                long fileCount = 0, folderCount = 0, size = 0;
                var stopwatch = Stopwatch.StartNew();
                var folders = new Stack<DirectoryInfo>();
                foreach (string path in included)
                {
                    // A path that is neither a file nor a folder adds nothing.
                    if (File.Exists(path))
                    {
                        fileCount++;
                        size += new FileInfo(path).Length;
                    }
                    else if (Directory.Exists(path))
                    {
                        folders.Push(new DirectoryInfo(path));
                    }

                    while (folders.Count > 0 && countingVersion == version)
                    {
                        DirectoryInfo folder = folders.Pop();
                        // Each folder popped counts itself, including the chosen folder itself.
                        folderCount++;
                        try
                        {
                            foreach (FileSystemInfo info in folder.EnumerateFileSystemInfos())
                            {
                                if (excluded.Contains(info.FullName))
                                {
                                    continue;
                                }

                                if (info is FileInfo file)
                                {
                                    fileCount++;
                                    size += file.Length;
                                }
                                else if ((info.Attributes & FileAttributes.ReparsePoint) == 0)
                                {
                                    folders.Push((DirectoryInfo)info);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A folder that cannot be read adds nothing.
                        }

                        if (stopwatch.ElapsedMilliseconds >= ReportInterval)
                        {
                            // Progress is raised on the thread-pool thread outside the lock.
                            OnScanProgressChanged(new FileStatisticEventArgs(fileCount, folderCount, size, false));
                            stopwatch.Restart();
                        }
                    }
                }

                // The check is made under the lock: an Add either bumps version before it, causing
                // a recount, or finds isCounting false and queues a new Count.
                lock (lockObj)
                {
                    // The paths changed while counting: count again.
                    if (countingVersion != version)
                    {
                        if (isDisposed)
                        {
                            isCounting = false;
                            return;
                        }

                        continue;
                    }

                    isCounting = false;
                    // This is raised while the lock is held, so an Add on another thread waits
                    // until the handlers return.
                    OnScanProgressChanged(new FileStatisticEventArgs(fileCount, folderCount, size, true));
                    return;
                }
            }
        }

        private void OnScanProgressChanged(FileStatisticEventArgs e)
        {
            var handler = ScanProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static bool IsSameOrUnder(string path, string folder)
        {
            if (path.Equals(folder, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The separator keeps C:\AB from counting as under C:\A.
            string prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
