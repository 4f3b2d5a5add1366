/*
 * Checks the settings-page metadata of Settings.Default. Gain offers 101 choices, 0 to 100, each
 * shown as its own number, while other settings offer none. Property names are matched without
 * regard to case when fields are checked for being read-only.
 */
using System.Linq;
using MotorolaXRSeriesReader.Properties;
using Xunit;

// Settings.Default and XRListener are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotorolaXRSeriesReader.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsPageOffersGainChoicesAndReadOnlyFields()
        {
            var choices = Settings.Default.GetChoices("gain").ToList();
            Assert.Equal(Enumerable.Range(0, 101), choices.Select(c => (int)c.Value));
            Assert.All(choices, c => Assert.Equal(c.Value.ToString(), c.ValueDisplay));
            Assert.Empty(Settings.Default.GetChoices("RequestTimeout"));

            Assert.True(Settings.Default.IsReadOnly("GAIN"));
            Assert.True(Settings.Default.IsReadOnly("ipaddress"));
            Assert.False(Settings.Default.IsReadOnly("RequestTimeout"));
        }
    }
}
