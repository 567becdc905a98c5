/*
 * Tests that settings survive a reload from their XML file and that an unlicensed disc backup plan
 * stops before doing any work. Each test instance gets its own temporary folder, which Dispose
 * deletes afterwards. The disc test changes the static DataManager.DataFolder, so it restores that
 * value in a finally block.
 */
using System;
using System.IO;
using BIUCore.Error;
using BIUCore.Manager;
using BIUCore.Models;
using Utilities;
using Xunit;

namespace BIUCore.Tests
{
    /// <summary>
    /// xUnit runs tests that share the "Core" collection one after another, so the static data
    /// folder is never changed by two tests at once.
    /// </summary>
    [Collection("Core")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets a folder
        /// name of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "biu-settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, and a test that fails early may never
            // create it.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DiscWarningChoicesSurviveARestartAndAnUndeterminedBoxClearsThem()
        {
            string file = Path.Combine(folder, "settings.xml");
            var settings = new AppSettings(file);
            settings.SetSetting("ODD_IsIgnoreDiscExistWarning", (bool?)true);
            settings.SetSetting("ODD_AlwaysUseSelectedDisc", false);

            // A new instance must read the file, so these checks test what was saved rather than
            // what was cached.
            var reopened = new AppSettings(file);
            Assert.True(reopened.GetBoolean("ODD_IsIgnoreDiscExistWarning", false));
            Assert.False(reopened.GetBoolean("ODD_AlwaysUseSelectedDisc", true));
            // This key is never written in this test.
            Assert.True(reopened.GetBoolean("ODD_IsFullErase", true));

            reopened.SetSetting("ODD_IsIgnoreDiscExistWarning", (bool?)null);
            Assert.False(new AppSettings(file).GetBoolean("ODD_IsIgnoreDiscExistWarning", false));
        }

        /// <summary>
        /// A disc plan first asks for its licence limitation, and a request that nobody answers is
        /// refused: without a licence the run stops there, with a blank disc in the recorder. It
        /// collects no file, burns nothing and leaves no restore point.
        /// </summary>
        [Fact]
        public void ADiscPlanStopsAtItsLicenceLimitationWithoutALicence()
        {
            DataManager.DataFolder = Path.Combine(folder, "data");
            UIJobManager manager = DataManager.UIJobManagerInstance;
            // The recorder stands under AppDataFolder.Current, which the test module points at a
            // temporary path.
            string disc = Path.Combine(AppDataFolder.Current, "OpticalDisc");
            Directory.CreateDirectory(disc);
            try
            {
                string source = Path.Combine(folder, "docs");
                Directory.CreateDirectory(source);
                File.WriteAllText(Path.Combine(source, "a.txt"), "a");
                BackupJob job = (BackupJob)Job.CreateNewJob(JobType.Backup);
                job.JobName = "Disc";
                job.JobTarget = JobTarget.OpticalDisk;
                job.TargetPath = @"R:\";
                job.SourceList.Add(new BackupSource { SourcePath = source, SourceFilter = MediaType.AllFiles });
                Assert.Equal(ErrorCode.OK, manager.AddBackupJob(job));

                manager.ForceStart(job);
                CoreTests.WaitForEnd(job);

                Assert.Equal(0, job.JobStatus.TotalCount);
                Assert.Empty(Directory.EnumerateFileSystemEntries(disc));
                Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
            }
            finally
            {
                Directory.Delete(disc, true);
                // Resetting the static folder keeps later tests from using this test's data.
                DataManager.DataFolder = null;
            }
        }
    }
}
