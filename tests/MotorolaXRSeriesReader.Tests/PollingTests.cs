using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CommonResources;
using MotorolaXRSeriesReader.Properties;
using Xunit;

namespace MotorolaXRSeriesReader.Tests
{
    public class PollingTests : ReaderTestBase
    {
        [Fact]
        public void InitializeSetsTheReaderUpForPolling()
        {
            // Initialize logs in with these values, as the login assert below shows; Reset
            // restores the defaults even if Initialize throws.
            Settings.Default.UserName = "operator";
            Settings.Default.Password = "secret";
            try
            {
                Assert.True(Reader.Initialize());
            }
            finally
            {
                Settings.Default.Reset();
            }
            Assert.Contains("oper=login&name=operator&pswd=secret", Sent());
            Assert.True(Reader.ReaderOk);
            for (var port = 1; port <= 4; port++)
            {
                // Each of ports 1 to 4 is expected to be added with the gain taken from the
                // settings.
                Assert.Contains(string.Format("oper=addPort&port={0}&type=1&gain={1}", port, Settings.Default.Gain), Sent());
            }
            // With (?m), $ matches at the end of each request line, so the input must be exactly
            // twelve digits, a dot and two digits of seconds.
            Assert.Matches(@"(?m)oper=setDateTime&input=\d{12}\.\d{2}$", Sent());
            Assert.Contains("oper=startPolling&onOff=1", Sent());
            Assert.Contains("oper=saveConfigFile", Sent());
            Assert.Contains("oper=purgeAllTags", Sent());

            // After the device is closed, Initialize must fail and ReaderOk must turn false.
            Device.Dispose();
            Assert.False(Reader.Initialize());
            Assert.False(Reader.ReaderOk);
        }

        [Fact]
        public void HarvestingHandsOnParsedTagsUntilStopped()
        {
            Assert.True(Reader.Initialize());
            Reader.StartHarvesting();
            Device.AddTag("T1 -52 1,3 0");
            // "T2 weak 2" has a non-numeric RSSI; the expected list shows it read as zero on every
            // antenna, with last antenna 2.
            Device.AddTag("T2 weak 2");
            // T3 carries event 1 and T4 event 2. T3 is expected to be absent from the handed-on
            // list, while T4 is kept.
            Device.AddTag("T3 -40 4 1");
            Device.AddTag("T4 -30 4 2");
            WaitFor(() => Lists.Any(l => l.Count == 3));

            var tags = Lists.First(l => l.Count == 3);
            Assert.Equal(new[] { "T1", "T2", "T4" }, tags.Select(t => t.TagNumber));
            // T1 was seen on antennas 1,3, so both get its RSSI of -52 while the others stay 0.
            // Its last antenna is 3, the last one listed.
            Assert.Equal(new[] { -52, 0, -52, 0, 3 }, new[] { tags[0].Antenna1, tags[0].Antenna2, tags[0].Antenna3, tags[0].Antenna4, tags[0].LastAntenna });
            Assert.Equal(new[] { 0, 0, 0, 0, 2 }, new[] { tags[1].Antenna1, tags[1].Antenna2, tags[1].Antenna3, tags[1].Antenna4, tags[1].LastAntenna });
            Assert.Equal(new[] { 0, 0, 0, -30, 4 }, new[] { tags[2].Antenna1, tags[2].Antenna2, tags[2].Antenna3, tags[2].Antenna4, tags[2].LastAntenna });
            // The reader name is expected to come from the zone attribute of the tag report.
            Assert.Equal(Zone, Reader.ReaderName);

            Reader.StopHarvesting();
            // Lets a poll already in flight finish, then checks that no further queryTags requests
            // arrive during the next second.
            Thread.Sleep(300);
            var queries = Count("oper=queryTags");
            Thread.Sleep(1000);
            Assert.Equal(queries, Count("oper=queryTags"));
        }

        [Fact]
        public void EmptyReportsRebootTheReader()
        {
            Assert.True(Reader.Initialize());
            Reader.StartHarvesting();
            // Stopped once the second reboot has set the new timer polling, so no timer outlives the test.
            WaitFor(() => Sent().Split("oper=shutdown").Skip(2).Any(p => p.Contains("oper=queryTags")));
            Reader.StopHarvesting();

            // Every reboot follows MAXEMPTYTAGLISTS + 1 empty reports, the first and the next.
            var parts = Sent().Split("oper=shutdown");
            Assert.Equal(XRReader.MAXEMPTYTAGLISTS + 1, Regex.Matches(parts[0], "oper=queryTags").Count);
            Assert.Equal(XRReader.MAXEMPTYTAGLISTS + 1, Regex.Matches(parts[1], "oper=queryTags").Count);
            // After a reboot, the reader must be set up again: port 4 added, polling switched on
            // and the version read.
            Assert.Contains("oper=addPort&port=4", parts[1]);
            Assert.Contains("oper=startPolling&onOff=1", parts[1]);
            Assert.Contains("oper=getVersion", parts[1]);
            // When the reboot path is taken, no empty list is handed on at all.
            Assert.Empty(Lists);
        }

        [Fact]
        public void EmptyReportsGoOutWhenMassIssueIsAllowed()
        {
            AccuDrawerCAHardware.Properties.Settings.Default.AllowMassIssue = true;
            try
            {
                Assert.True(Reader.Initialize());
                Reader.StartHarvesting();
                // With mass issue allowed, more than MAXEMPTYTAGLISTS + 1 lists must arrive, all
                // of them empty, and no shutdown may be sent.
                WaitFor(() => Lists.Count > XRReader.MAXEMPTYTAGLISTS + 1);
                Reader.StopHarvesting();
            }
            finally
            {
                AccuDrawerCAHardware.Properties.Settings.Default.AllowMassIssue = false;
            }
            Assert.All(Lists, Assert.Empty);
            Assert.DoesNotContain("oper=shutdown", Sent());
        }

        [Fact]
        public void TransmitPowerIsClampedSavedAndSentToEveryAntenna()
        {
            // A gain below 0 is clamped to 0 and one above 100 to 100. Reload rereads the stored
            // settings, so GetTransmitPower has to return the saved value.
            Reader.SetTransmitPower(-5);
            Settings.Default.Reload();
            Assert.Equal(0, Reader.GetTransmitPower());
            Assert.Contains("oper=addPort&port=4&type=1&gain=0", Sent());

            Reader.SetTransmitPower(150);
            Settings.Default.Reload();
            Assert.Equal(100, Reader.GetTransmitPower());
            for (var port = 1; port <= 4; port++)
            {
                Assert.Contains(string.Format("oper=addPort&port={0}&type=1&gain=100", port), Sent());
            }
            Assert.Contains("oper=saveConfigFile", Sent());
        }

        [Fact]
        public void PurgeTagsEmptiesTheReader()
        {
            Device.AddTag("T1 -52 1");
            Reader.PurgeTags();
            // PurgeTags is judged by the device's tag count, which only purgeAllTags clears.
            Assert.Equal(0, Device.TagCount);
        }

        [Fact]
        public void PollingIsSwitchedOnTheReader()
        {
            string error;
            Assert.True(Reader.EnablePolling(out error));
            Assert.True(Device.Polling);
            Assert.True(Reader.DisablePolling(out error));
            Assert.False(Device.Polling);

            // Once the device is closed, each switch returns false with its own message text.
            Device.Dispose();
            Assert.False(Reader.EnablePolling(out error));
            Assert.Equal(ATRMessage.Unable_to_enable_polling, error);
            Assert.False(Reader.DisablePolling(out error));
            Assert.Equal(ATRMessage.Unable_to_disable_polling, error);
        }

        [Fact]
        public void ReaderInfoIsTheVersionAfterAPing()
        {
            string info;
            Assert.True(Reader.GetReaderInfo(out info));
            Assert.Contains(Device.Version, info);

            // An empty address makes GetReaderInfo fail with the no-ping message formatted from
            // that same address.
            Reader.IpAddress = string.Empty;
            Assert.False(Reader.GetReaderInfo(out info));
            Assert.Equal(string.Format(ATRMessage.No_ping_response_from_0, string.Empty), info);
        }
    }
}
