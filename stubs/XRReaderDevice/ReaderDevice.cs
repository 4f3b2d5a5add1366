// Stand-in for a Motorola XR reader device, written from the /cgi-bin/ calls that XRReader sends.
// It holds the tags fed to it and notifies the host link, as a reader does; it is not the reader's firmware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace XRReaderDevice
{
    public class ReaderDevice : IDisposable
    {
        // The proxy each oper is sent to, matched without case.
        private static readonly Dictionary<string, string> _operProxies = new Dictionary<string, string>
        {
            { "login", "loginProxy" }, { "logout", "coreProxy" }, { "startPolling", "coreProxy" },
            { "setHostLink", "coreProxy" }, { "setNotifyOption", "coreProxy" }, { "saveConfigFile", "coreProxy" },
            { "purgeTags", "coreProxy" }, { "getVersion", "coreProxy" }, { "setDateTime", "coreProxy" },
            { "shutdown", "coreProxy" }, { "addPort", "consoleProxy" }, { "queryTags", "dataProxy" },
            { "queryEvents", "dataProxy" }, { "purgeAllTags", "dataProxy" }
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpClient _notifier;
        private readonly List<string> _requests = new List<string>();
        private readonly List<string[]> _tags = new List<string[]>();
        private readonly List<string[]> _events = new List<string[]>();
        private readonly object _locker = new object();
        private readonly string _zone;
        private string _hostLink;

        public ReaderDevice(string ip, int port, string zone)
        {
            _zone = zone;
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", ip, port));
            // Notifications leave from the reader's own address, which the host looks the reader up by.
            var handler = new SocketsHttpHandler();
            handler.ConnectCallback = async (context, token) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(ip), 0));
                await socket.ConnectAsync(context.DnsEndPoint, token);
                return new NetworkStream(socket, true);
            };
            _notifier = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) };
        }

        public bool Polling { get; private set; }
        public string Version { get { return "XR stand-in 1.0"; } }

        public int TagCount
        {
            get { lock (_locker) { return _tags.Count; } }
        }

        /// <summary>The request URLs served so far, decoded.</summary>
        public string[] Requests
        {
            get { lock (_locker) { return _requests.ToArray(); } }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                var body = Handle(context.Request);
                context.Response.StatusCode = body == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The reply body, or null for an unknown path or oper.</summary>
        private string Handle(HttpListenerRequest request)
        {
            var query = request.QueryString;
            var oper = query["oper"] ?? string.Empty;
            lock (_locker)
            {
                _requests.Add(WebUtility.UrlDecode(request.RawUrl));
                string proxy;
                var path = request.Url.AbsolutePath;
                if (!_operProxies.TryGetValue(oper, out proxy)
                    || !string.Equals(path, "/cgi-bin/" + proxy, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                switch (oper)
                {
                    case "startPolling":
                        Polling = query["onOff"] == "1";
                        break;
                    case "setHostLink":
                        _hostLink = query["link"];
                        break;
                    case "getVersion":
                        return string.Format("<Matrics><Version>{0}</Version></Matrics>", Version);
                    case "queryTags":
                        return TagReport(_tags);
                    case "queryEvents":
                        var events = TagReport(_events);
                        _events.Clear();
                        return events;
                    case "purgeAllTags":
                        _tags.Clear();
                        _events.Clear();
                        break;
                }
                return string.Format("<Matrics><Ok oper=\"{0}\" /></Matrics>", SecurityElement.Escape(oper));
            }
        }

        private string TagReport(List<string[]> tags)
        {
            var report = new StringBuilder();
            report.AppendFormat("<Matrics><Pair zone=\"{0}\">", SecurityElement.Escape(_zone));
            foreach (var tag in tags)
            {
                report.AppendFormat("<Tag raw=\"{0}\" rssi=\"{1}\" RPL=\"{2}\" time=\"{3}\"{4}/>",
                    SecurityElement.Escape(tag[0]), SecurityElement.Escape(tag[1]), SecurityElement.Escape(tag[2]), tag[3],
                    tag.Length > 4 ? string.Format(" event=\"{0}\"", SecurityElement.Escape(tag[4])) : string.Empty);
            }
            return report.Append("</Pair></Matrics>").ToString();
        }

        /// <summary>Adds a tag from a line "RAW RSSI ANTENNAS [EVENT]" and notifies the host link.</summary>
        public void AddTag(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                throw new FormatException("a tag line is: RAW RSSI ANTENNAS [EVENT]");
            }
            var time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var tag = new[] { parts[0], parts[1], parts[2], time }.Concat(parts.Skip(3).Take(1)).ToArray();
            string link;
            lock (_locker)
            {
                _tags.Add(tag);
                _events.Add(tag);
                link = _hostLink;
            }
            if (link != null)
            {
                try
                {
                    _notifier.GetStringAsync(link + "notify").Wait();
                }
                catch (Exception e)
                {
                    Console.WriteLine(string.Format("notify {0} failed: {1}", link, e.GetBaseException().Message));
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
            _notifier.Dispose();
        }
    }
}
