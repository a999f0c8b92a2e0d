/*
 * Checks that option properties set on one Model are stored at once and read back by a new Model,
 * and how they appear in the exe configuration's appSettings.
 */
using System.Configuration;
using Xunit;

namespace ALDAVEL.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void OptionsSetOnTheModelAreReadAgainByTheNextModel()
        {
            Model model = new Model();
            model.PlayerSpeedUnit = "mph";
            model.DoLoadLastLayout = true;
            model.DefaultShowSeriesPoints = true;
            model.DefaultSeriesType = SeriesTypes.StraightLine;
            model.LastLayoutName = "Layouts\\Track";

            Model next = new Model();
            Assert.Equal("mph", next.PlayerSpeedUnit);
            Assert.True(next.DoLoadLastLayout);
            Assert.True(next.DefaultShowSeriesPoints);
            Assert.Equal(SeriesTypes.StraightLine, next.DefaultSeriesType);
            Assert.Equal("Layouts\\Track", next.LastLayoutName);

            // in the forms the Options window's Import reads
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            // The stored forms differ by option: DoLoadLastLayout as 1, DefaultShowSeriesPoints as
            // True, and the series type by its enum name. These values stay in the test host's
            // configuration after the test.
            Assert.Equal("1", settings["DoLoadLastLayout"].Value);
            Assert.Equal("True", settings["DefaultShowSeriesPoints"].Value);
            Assert.Equal("StraightLine", settings["DefaultSeriesType"].Value);
        }
    }
}
