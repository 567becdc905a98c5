using System;
using System.Globalization;
using System.IO;
using Ellemex.License;
using Utilities;
using Utilities.Extensions;
using Xunit;

namespace BIUCore.Tests
{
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

        [Fact]
        public void NoLimitationIsActivatedWithoutALicence()
        {
            foreach (LicenseLimitationId id in Enum.GetValues(typeof(LicenseLimitationId)))
            {
                Assert.False(LicenseLimitation.Activate(id));
                Assert.False(LicenseLimitation.IsActivated(id));
            }
            Assert.False(LicenseLimitation.Activate((LicenseLimitationId)Enum.Parse(typeof(LicenseLimitationId), "Backup2Disc")));
        }

        [Theory]
        [InlineData(0L, "0 B")]
        [InlineData(1023L, "1023 B")]
        [InlineData(1536L, "1.5 KB")]
        [InlineData(5368709120L, "5 GB")]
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
