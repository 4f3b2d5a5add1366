// Stand-in for a Motorola XR reader device: a console program fed tags on standard input.
using System;

namespace XRReaderDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var ip = args.Length > 0 ? args[0] : "127.0.0.1";
            var port = args.Length > 1 ? int.Parse(args[1]) : 80;
            var zone = args.Length > 2 ? args[2] : "XR-STAND-IN";
            using (var device = new ReaderDevice(ip, port, zone))
            {
                device.Start();
                Console.WriteLine(string.Format("Reader stand-in on http://{0}:{1}/, zone {2}. Type tags as RAW RSSI ANTENNAS [EVENT]; end with Ctrl-D.", ip, port, zone));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        device.AddTag(line);
                    }
                    catch (FormatException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
