using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ValviVik.ATR.MachineManagement.Hardware;
using Xunit;
using XRReaderDevice;

namespace MotorolaXRSeriesReader.Tests
{
    /// <summary>A reader stand-in on 127.0.0.1:80 and an XRReader pointed at it, as a host joins them.</summary>
    public abstract class ReaderTestBase : IDisposable
    {
        protected const string Zone = "ZONE-1";
        protected readonly ReaderDevice Device = new ReaderDevice("127.0.0.1", 80, Zone);
        protected readonly XRReader Reader = new XRReader { IpAddress = "127.0.0.1" };
        private readonly List<List<RFIDTagInfo>> _lists = new List<List<RFIDTagInfo>>();

        protected ReaderTestBase()
        {
            Device.Start();
            // Both this handler and the Lists getter lock the same list, so a test reads a
            // consistent copy while lists are still arriving.
            Reader.TagListChanged += (reader, tags) => { lock (_lists) { _lists.Add(tags); } };
        }

        /// <summary>The tag lists handed on so far.</summary>
        protected List<List<RFIDTagInfo>> Lists
        {
            get { lock (_lists) { return _lists.ToList(); } }
        }

        /// <summary>The requests the device saw, one a line.</summary>
        protected string Sent()
        {
            return string.Join("\n", Device.Requests);
        }

        protected int Count(string fragment)
        {
            // Escaping makes the fragment match literally, so "&" and "." count only as
            // themselves.
            return Regex.Matches(Sent(), Regex.Escape(fragment)).Count;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // The wait fails with "timed out" once 15 seconds have passed, and it checks the
            // condition every 50 ms until then.
            var end = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public virtual void Dispose()
        {
            Reader.Dispose();
            Device.Dispose();
        }
    }
}
