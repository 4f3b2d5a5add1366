// The host's part: creates XRReader for an IP address, prints the tag lists it hands on and runs
// polling (default) or notification (lpr) mode until Enter.
using System;
using MotorolaXRSeriesReader;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without an IP argument the program prints its usage and exits with code 1 before any
            // reader is created.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- IP [lpr]");
                return 1;
            }
            // Notification mode is chosen only when the second argument is exactly "lpr"; any
            // other second argument keeps polling mode.
            var lpr = args.Length > 1 && args[1] == "lpr";
            using (var reader = new XRReader { IpAddress = args[0] })
            {
                reader.TagListChanged += (sender, tags) =>
                {
                    Console.WriteLine(string.Format("TAG LIST from {0}: {1} tags", sender.ReaderName, tags.Count));
                    foreach (var tag in tags)
                    {
                        // Picks the RSSI of the antenna that saw the tag last: LastAntenna 3
                        // indexes element 2, which is Antenna3. A LastAntenna outside 1 to 4
                        // throws IndexOutOfRangeException inside the handler.
                        var rssi = new[] { tag.Antenna1, tag.Antenna2, tag.Antenna3, tag.Antenna4 }[tag.LastAntenna - 1];
                        Console.WriteLine(string.Format("  TAG {0} antenna {1} rssi {2}", tag.TagNumber, tag.LastAntenna, rssi));
                    }
                };
                string info;
                Console.WriteLine(string.Format("READER INFO ({0}): {1}", reader.GetReaderInfo(out info), info));
                // In lpr mode the reader is set up with the host's current clock, and no
                // harvesting call follows; in polling mode harvesting is started explicitly below.
                var ready = lpr ? reader.InitializeLPR(() => DateTime.Now) : reader.Initialize();
                Console.WriteLine(string.Format("READER SET UP: {0}; press Enter to stop", ready));
                if (!lpr)
                {
                    reader.StartHarvesting();
                }
                Console.ReadLine();
                // Shutdown mirrors the chosen mode: DisposeLPR undoes notification mode and
                // StopHarvesting ends polling, both before the using block disposes the reader.
                if (lpr)
                {
                    reader.DisposeLPR();
                }
                else
                {
                    reader.StopHarvesting();
                }
            }
            return 0;
        }
    }
}
