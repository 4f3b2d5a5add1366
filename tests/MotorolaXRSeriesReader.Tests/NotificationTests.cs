using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MotorolaXRSeriesReader.Tests
{
    public class NotificationTests : ReaderTestBase
    {
        [Fact]
        public void InitializeLprSetsTheReaderUpToNotifyThisHost()
        {
            var time = new DateTime(2026, 3, 7, 9, 5, 2);
            Assert.True(Reader.InitializeLPR(() => time));
            var sent = Sent();
            Assert.Contains("oper=setHostLink&link=http://127.0.0.1:722/", sent);
            // Expects the fixed time in month, day, hour, minute and year order, with the seconds
            // after the dot.
            Assert.Contains("oper=setDateTime&input=030709052026.02", sent);
            foreach (var option in new[] { "New Tag&option=1", "Tag Not Visible&option=1", "Visibility Changed&option=1", "Threshold&option=0", "Exception&option=1" })
            {
                Assert.Contains("oper=setNotifyOption&name=" + option, sent);
            }
            // Polling must be switched off before it is switched on. The index of onOff=0 has to
            // lie between 0 and the index of onOff=1, so a missing onOff=0 (index -1) also fails.
            Assert.InRange(sent.IndexOf("oper=startPolling&onOff=0"), 0, sent.IndexOf("oper=startPolling&onOff=1"));
            Assert.Contains("oper=saveConfigFile", sent);

            // With the device closed, InitializeLPR must report failure.
            Device.Dispose();
            Assert.False(Reader.InitializeLPR(() => time));
        }

        [Fact]
        public async Task NotificationsHandTagsOnUntilDisposed()
        {
            Assert.True(Reader.InitializeLPR(() => DateTime.Now));
            // Readers that drop the connection before the acknowledgement is written leave the listener accepting.
            for (var i = 0; i < 20; i++)
            {
                // A linger time of 0 makes the dispose send a reset instead of a graceful close,
                // so the listener sees an aborted connection on each of the twenty tries.
                using (var dropped = new TcpClient("127.0.0.1", 722) { LingerState = new LingerOption(true, 0) })
                {
                    dropped.GetStream().Write(Encoding.ASCII.GetBytes("GET /notify HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
                }
            }
            Device.AddTag("T1 -52 1,3 0");
            WaitFor(() => Lists.Any(l => l.Any(t => t.TagNumber == "T1")));
            using (var client = new HttpClient())
            {
                // Even a path other than notify must get a reply containing HostAck while
                // notification mode is on.
                Assert.Contains("<HostAck />", await client.GetStringAsync("http://127.0.0.1:722/test"));
            }

            Reader.DisposeLPR();
            // Both counts are taken before T2 is added, so the wait below can detect the new
            // queryEvents and the number of lists can be compared afterwards.
            var events = Count("oper=queryEvents");
            var lists = Lists.Count;
            Device.AddTag("T2 -40 2 0");
            // The notify now goes to a one-off reader that reports the tags as rogue.
            WaitFor(() => Count("oper=queryEvents") > events);
            // The pause gives a late TagListChanged time to arrive before the test asserts that
            // the number of lists has not changed.
            Thread.Sleep(200);
            Assert.Equal(lists, Lists.Count);
        }

        public override void Dispose()
        {
            Reader.DisposeLPR();
            base.Dispose();
        }
    }
}
