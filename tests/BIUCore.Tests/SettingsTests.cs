using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BIUCore.Error;
using BIUCore.Event;
using BIUCore.Manager;
using BIUCore.Models;
using BIUCore.Native;
using Ellemex.License;
using Utilities;
using Utilities.Extensions;
using Xunit;

namespace BIUCore.Tests
{
    [Collection("Core")]
    public class SettingsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "biu-settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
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

            var reopened = new AppSettings(file);
            Assert.True(reopened.GetBoolean("ODD_IsIgnoreDiscExistWarning", false));
            Assert.False(reopened.GetBoolean("ODD_AlwaysUseSelectedDisc", true));
            Assert.True(reopened.GetBoolean("ODD_IsFullErase", true));

            reopened.SetSetting("ODD_IsIgnoreDiscExistWarning", (bool?)null);
            Assert.False(new AppSettings(file).GetBoolean("ODD_IsIgnoreDiscExistWarning", false));
        }

        [Fact]
        public void ADamagedSettingsFileGivesTheDefaults()
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "settings.xml");
            File.WriteAllText(file, "<Settings><Setting Key=");

            var settings = new AppSettings(file);
            Assert.True(settings.GetBoolean("ODD_IsFullErase", true));
            settings.SetSetting("ODD_IsFullErase", false);
            Assert.False(new AppSettings(file).GetBoolean("ODD_IsFullErase", true));
        }

        /// <summary>
        /// A disc plan first asks for its licence limitation. Answered as BackupController answers
        /// it (the limitation named in Message1 is activated, else Cancel), the run stops there
        /// without a licence: nothing else is asked and no restore point is made.
        /// </summary>
        [Fact]
        public void ADiscPlanStopsAtItsLicenceLimitationWithoutALicence()
        {
            DataManager.DataFolder = Path.Combine(folder, "data");
            UIJobManager manager = DataManager.UIJobManagerInstance;
            var requests = new List<ActionEvent>();
            EventHandler<ShowDialogEventArgs> answer = (s, e) =>
            {
                requests.Add(e.ActionEvent);
                if (e.ActionEvent == ActionEvent.ODD_CheckLimitation)
                {
                    var id = (LicenseLimitationId)Enum.Parse(typeof(LicenseLimitationId), e.ActionUtility.Messages.Message1);
                    e.ResultCode = LicenseLimitation.Activate(id) ? ShowDialogResult.Yes : ShowDialogResult.Cancel;
                }
            };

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

                manager.ShowDialog += answer;
                manager.ForceStart(job);
                CoreTests.WaitForEnd(job);

                Assert.Equal(new[] { ActionEvent.ODD_CheckLimitation }, requests);
                Assert.Empty(DataManager.RestorePointManager.GetRestorePoints(job));
            }
            finally
            {
                manager.ShowDialog -= answer;
                DataManager.DataFolder = null;
            }
        }

        [Theory]
        [InlineData(1023L, "1023 B")]
        [InlineData(1536L, "1.5 KB")]
        [InlineData(1099511627776L, "1 TB")]
        public void FileSizesUseTheLargestWholeUnit(long bytes, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(expected, bytes.ToFileSize());
        }

        [Theory]
        [InlineData(1288490188.8, "1.2 GB")]
        [InlineData(16106127360.0, "15 GB")]
        [InlineData(129452998.656, "123 MB")]
        [InlineData(1324997410.816, "1.23 GB")]
        public void StorageSpaceKeepsThreeSignificantDigits(double bytes, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(expected, bytes.ToFileSizeWithValidNumber());
        }
    }
}
