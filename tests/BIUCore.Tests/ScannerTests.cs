/*
 * Tests two scanning engines against a small tree of files. PathScanner walks a root and reports
 * the folders holding files of the checked categories. FileStatistic counts files, folders and
 * bytes under checked paths and reports the result through ScanProgressChanged. Each test instance
 * builds its files under a GUID-named temp root, which Dispose deletes. The scanner is polled
 * until IsScanning turns false, and the statistics are awaited through their completed event.
 */
using System;
using System.IO;
using System.Threading;
using FileExplorer.FileStatistic;
using FolderScannerEngineLib;
using Xunit;

namespace BIUCore.Tests
{
    public class ScannerTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "h6-scan-" + Guid.NewGuid().ToString("N"));

        public ScannerTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string WriteFile(string relativePath, int size)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        [Fact]
        public void ScanFindsTheOutermostFoldersOfTheCheckedCategoriesAndEndsAtFullProgress()
        {
            // All files but one are 16 KB. Only the 100-byte png in Icons is small enough for
            // bIgnoreSmallFiles to drop, so Icons is not reported.
            string topFile = WriteFile("top.jpg", 16 * 1024);
            WriteFile("Photos/a.jpg", 16 * 1024);
            WriteFile("Docs/b.pdf", 16 * 1024);
            WriteFile("Docs/Old/c.docx", 16 * 1024);
            // Music is left unchecked below, and Other's file belongs to no category, so neither
            // folder appears in the result.
            WriteFile("Music/d.mp3", 16 * 1024);
            WriteFile("Icons/e.png", 100);
            WriteFile("Other/f.bin", 16 * 1024);

            // The same calls, in the same order, as the sources step makes.
            IPathScanner scanner = new PathScanner(root);
            scanner.StopScanning();
            // The struct is declared without new, so C# requires every field to be assigned before
            // it is passed by ref. Each field is a 0 or 1 flag.
            _tagScanSetting setting;
            setting.bScanRemovableHardDisc = 0;
            setting.bScanRemovable = 0;
            setting.bScanNetwork = 0;
            setting.bAddWindowsLibrary = 1;
            setting.bIgnoreSmallFiles = 1;
            setting.bNeedScanDocument = 1;
            setting.bNeedScanImage = 1;
            setting.bNeedScanMusic = 0;
            setting.bNeedScanVideo = 0;
            scanner.InitializeEX(ref setting);
            // With a threshold of 1, a single matching file is enough for a folder to be reported.
            scanner.SetNumMultimediaFileThreshold(1);
            scanner.StartScanning();
            while (scanner.IsScanning())
            {
                Thread.Sleep(10);
            }

            // Docs is reported once, although its Old subfolder also holds a document, because
            // only the outermost folder counts.
            var found = (string[])scanner.GetFoundMultimediaPaths();
            // A file right in the scanned folder is found on its own, not as the whole folder.
            Assert.Equal(new[] { Path.Combine(root, "Docs"), Path.Combine(root, "Photos"), topFile }, found);
            // Progress ends at 1000, the top of its scale.
            Assert.Equal(1000, scanner.GetCurrentProgressValue());

            // Unchecking every category stops the scan: what it found is not handed on.
            scanner.StopScanning();
            Assert.Empty((string[])scanner.GetFoundMultimediaPaths());
        }

        /// <summary>
        /// Subscribes before calling change, so the completed event cannot be missed. It waits up
        /// to 10 seconds, ignores progress events that are not complete, and returns the first
        /// completed one.
        /// </summary>
        private static FileStatisticEventArgs CountAndWait(IFileStatistic stat, Action change)
        {
            FileStatisticEventArgs completed = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<FileStatisticEventArgs> handler = (sender, e) =>
                {
                    if (e.IsCompleted)
                    {
                        completed = e;
                        done.Set();
                    }
                };
                stat.ScanProgressChanged += handler;
                change();
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                stat.ScanProgressChanged -= handler;
            }

            return completed;
        }

        [Fact]
        public void StatisticsCountFilesFoldersAndBytesAndLeaveOutAnUncheckedSubFolder()
        {
            string a = Path.GetDirectoryName(WriteFile("A/1.jpg", 10));
            string b = Path.GetDirectoryName(WriteFile("A/B/2.txt", 20));
            string c = Path.GetDirectoryName(WriteFile("C/3.mp3", 30));
            WriteFile("D/4.doc", 40);

            using (IFileStatistic stat = new FileStatistic())
            {
                // Checking A and C counts 1.jpg, 2.txt and 3.mp3: 3 files, 3 folders (A, A/B and
                // C), and 10+20+30 = 60 bytes. D is never added.
                var e = CountAndWait(stat, () => stat.Add(true, new[] { a, c }));
                Assert.Equal(new long[] { 3, 3, 60 }, new[] { e.FileCount, e.FolderCount, e.Size });

                // Unchecking B removes 2.txt and folder B: 2 files, 2 folders and 40 bytes.
                e = CountAndWait(stat, () => stat.Add(false, new[] { b }));
                Assert.Equal(new long[] { 2, 2, 40 }, new[] { e.FileCount, e.FolderCount, e.Size });

                // Checking B again restores 3, 3 and 60.
                e = CountAndWait(stat, () => stat.Add(true, new[] { b }));
                Assert.Equal(new long[] { 3, 3, 60 }, new[] { e.FileCount, e.FolderCount, e.Size });

                // Reset also raises a completed event, with every count at zero.
                e = CountAndWait(stat, stat.Reset);
                Assert.Equal(new long[] { 0, 0, 0 }, new[] { e.FileCount, e.FolderCount, e.Size });
            }
        }
    }
}
