/*
 * Drives an RFID reader entirely through HTTP GET calls to its CGI endpoints and exposes it as an
 * IRFIDTagReader. Initialize logs in, pushes the transmit power, clock and polling settings, saves
 * the reader's configuration, then judges success by whether the reader answers a version request,
 * and leaves a stopped polling timer behind. StartHarvesting arms that timer; each tick fetches
 * the tag list, parses the XML into RFIDTagInfo objects and raises TagListChanged, while a run of
 * empty lists triggers a reboot and re-initialization. InitializeLPR instead registers with
 * XRListener and points the reader's host link at this machine, and QueryEvents fetches event
 * lists on demand. Every request goes through HttpSend, and configuration steps are bracketed by a
 * fresh login and a logout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using System.Text;
using CommonResources;
using ValviVik.ATR.Hardware;


namespace MotorolaXRSeriesReader
{
    [FriendlyName("Motorola XR Series")]
    public class XRReader : IRFIDTagReader, IDisposable, IPortNumber
    {
        /// <summary>
        /// Tolerated run of empty tag reports: the counter climbs 0 to 5 on empty reports, and the
        /// sixth consecutive empty report reboots the reader.
        /// </summary>
        public const int MAXEMPTYTAGLISTS = 5;
        private Action<IRFIDTagReader, List<RFIDTagInfo>> _tagListHandler;
        private Timer _pollingTimer;
        /// <summary>
        /// The timer only exists after Initialize, which sets this to 250 first, so started polling
        /// ticks every 250 ms.
        /// </summary>
        private int _pollingInterval = 500; // in millisec
        private int _emptyTagLists;
        /// <summary>
        /// Set while a tick is querying so a tick that fires before the previous one finishes skips
        /// instead of starting a second query.
        /// </summary>
        private bool _querying;
        private bool _disposed;
        /// <summary>
        /// Port 722 is the default that SetHostLink puts into the callback URL it gives the reader.
        /// </summary>
        public XRReader()
        {
            Port = 722;
        }

        /// <summary>
        /// Subscribers are kept in a private delegate so OnTagListChanged can invoke them and
        /// swallow their exceptions.
        /// </summary>
        public event Action<IRFIDTagReader, List<RFIDTagInfo>> TagListChanged
        {
            add { _tagListHandler += value; }
            remove { _tagListHandler -= value; }
        }

        public bool Initialize()
        {
            // An address set before Initialize wins; the configured one is used only when none is
            // set.
            if (string.IsNullOrEmpty(IpAddress))
                IpAddress = Properties.Settings.Default.IpAddress;

            string reply = string.Empty;
            var success = this.LogInFirst(out reply);
            if (success)
            {
                // SetTransmitPower runs its own login and logout, which ends this session, so the
                // next line logs in again before the clock and polling calls.
                SetTransmitPower(Properties.Settings.Default.Gain);
                if (this.LogInFirst(out reply))
                {
                    this.SetReaderTime(() => DateTime.Now, out reply);
                    EnablePolling(out reply);
                    SaveReaderConfig(out reply);
                }
                // Purge and logout run whenever the first login worked, even if the second one
                // failed.
                PurgeReaderTags();
                Logout(out reply);
            }
            try
            {
                // The result depends only on the version reply; failures in the configuration
                // steps above do not change it.
                success = !string.IsNullOrEmpty(this.GetVersion());
            }
            catch (Exception)
            {
                success = false;
            }


            _pollingInterval = 250;
            // timer turned off; the one from an earlier Initialize is disposed first
            if (_pollingTimer != null)
                _pollingTimer.Dispose();
            // Infinite due time and period mean no ticks until StartHarvesting calls Change; the
            // instance is passed as state because the callback is static.
            _pollingTimer = new Timer(TimerCallBack, this, Timeout.Infinite, Timeout.Infinite);
            ReaderOk = success;
            return success;
        }

        /// <summary>
        /// Any non-empty body counts as success; the content is not inspected. The same rule holds
        /// for every command method below.
        /// </summary>
        private bool Logout(out string error)
        {
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=logout", IpAddress);
            error = string.Empty;

            var reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_logout;
            return false;
        }

        public bool EnablePolling(out string error)
        {
            error = string.Empty;
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=startPolling&onOff=1", IpAddress);
            var reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_enable_polling;
            return false;
        }

        public bool DisablePolling(out string error)
        {
            error = string.Empty;
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=startPolling&onOff=0", IpAddress);
            string reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_disable_polling;
            return false;
        }

        /// <summary>
        /// Clears the reader's stored tags and events; the reply is ignored.
        /// </summary>
        private void PurgeReaderTags()
        {
            var cmd = string.Format("http://{0}/cgi-bin/dataProxy?oper=purgeAllTags&clean=1&events=1", IpAddress);
            HttpSend(cmd);
        }

        /// <summary>
        /// If login fails, polling is simply resumed and no reboot is sent. Otherwise the shutdown
        /// reply is ignored, and Initialize replaces the timer with a new stopped one, so
        /// StartHarvesting must run after it to arm that new timer.
        /// </summary>
        private void RebootReader()
        {
            string error = String.Empty;
            StopHarvesting();
            if (!LogInFirst(out error))
            {
                StartHarvesting();
                return;
            }


            MachineManager.OnDebugLogEvent(this, "ATTEMPTING READER REBOOT");

            var restart = String.Format("http://{0}/cgi-bin/coreProxy?oper=shutdown&confirm=1&choice=1", IpAddress);
            HttpSend(restart);
            Initialize();
            StartHarvesting();


        }

        /// <summary>
        /// Sends up to tries requests and returns the first non-empty body, or an empty string when
        /// all fail (at once when tries is 0). Failures clear ReaderOk, but a success never sets it
        /// back.
        /// </summary>
        private string HttpSend(string url, int tries, bool log = true)
        {
            var response = string.Empty;

            for (var i = 0; i < tries; i++)
            {
                // Cuts everything after "pswd=" and appends asterisks, so a URL ending in
                // "&pswd=abc" is logged as "&pswd=****"; any parameters after the password are cut
                // too.
                var logUrl = url.Contains("pswd=") ? url.Substring(0, url.IndexOf("pswd=") + 5) + "****" : url;
                MachineManager.OnDebugLogEvent(this, string.Format("XR SEND: {0}", logUrl));

                var request = HttpWebRequest.Create(url);
                // HttpWebRequest.Timeout is in milliseconds, so each attempt can wait this long
                // before failing.
                request.Timeout = Properties.Settings.Default.RequestTimeout;
                HttpWebResponse webResponse = null;

                try
                {
                    // GetResponse also throws for error status codes, so those count as failed
                    // attempts like a lost connection.
                    webResponse = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception e)
                {
                    MachineManager.OnLogEvent(this, "HTTP error: {0}\r\n{1}", e.Message, e.StackTrace);
                    this.ReaderOk = false;
                }

                StringBuilder sb = new StringBuilder();
                if (webResponse != null)
                {
                    Stream responseStream = webResponse.GetResponseStream();

                    try
                    {
                        int responseByte;
                        // Each byte becomes the char with the same code, so a multi-byte character
                        // arrives as several chars.
                        while ((responseByte = responseStream.ReadByte()) != -1)
                            sb.Append((char)responseByte);//doesn't support more than 8 bit characters

                        webResponse.Close();
                    }

                    catch { sb.Clear(); } //a partial body is discarded, so the send is tried again

                    finally
                    {
                        if (responseStream != null)
                            responseStream.Dispose();
                    }

                }
                else
                    this.ReaderOk = false;


                // Tag queries pass log false so large tag lists are not written to the debug log.
                MachineManager.OnDebugLogEvent(this, string.Format("XR RECEIVE: {0}", log ? sb.ToString() : "SKIP LOGGING"));
                response = sb.ToString();

                // An empty body counts as failure, so with five tries and a silent reader this
                // makes five requests, each up to the request timeout.
                if (!string.IsNullOrEmpty(response))
                    break;
            }

            return response;

        }

        /// <summary>
        /// The default of five attempts is what every command uses except SetHostLink.
        /// </summary>
        private string HttpSend(string url, bool log = true)
        {
            return HttpSend(url, 5, log);
        }


        /// <summary>
        /// ParseQueryResponse returns an empty list for no reply or unparseable XML, so those count
        /// as empty reports here. An empty list is still forwarded, with the counter reset, when
        /// mass issue is allowed or the manager reports a port; otherwise it only counts toward a
        /// reboot.
        /// </summary>
        private void QueryReaderTags()
        {
            var cmd = string.Format("http://{0}/cgi-bin/dataproxy?oper=queryTags&rssi=1&norun=1", IpAddress);

            var tagList = ParseQueryResponse(cmd);
            MachineManager.OnDebugLogEvent(this, string.Format("{0} TAGS RECEIVED IN TAG REPORT", tagList.Count));
            if (tagList.Count > 0 || AccuDrawerCAHardware.Properties.Settings.Default.AllowMassIssue || MachineManager.GlobalManager.HavePort())
            {
                _emptyTagLists = 0;
                ReaderOk = true;
                OnTagListChanged(this, tagList);

            }
            else if (_emptyTagLists < MAXEMPTYTAGLISTS)
            {
                _emptyTagLists++;
            }
            else
            {
                ReaderOk = false;
                _emptyTagLists = 0;
                RebootReader();
            }

        }



        /// <summary>
        /// Unlike QueryReaderTags, this forwards every result, even an empty one, and always marks
        /// the reader OK.
        /// </summary>
        internal void QueryEvents()
        {
            var cmd = string.Format("http://{0}/cgi-bin/dataproxy?oper=queryEvents&norun=1&rssi=1&map=1", IpAddress);
            var tagList = ParseQueryResponse(cmd);
            ReaderOk = true;
            OnTagListChanged(this, tagList);

        }


        /// <summary>
        /// Logging out first drops any session left open; its error is overwritten just below.
        /// EscapeDataString keeps characters such as &amp; or = in credentials from splitting the
        /// query string.
        /// </summary>
        private bool LogInFirst(out string error)
        {
            Logout(out error);
            var apiCall = string.Format("http://{0}/cgi-bin/loginProxy?oper=login&name={1}&pswd={2}", IpAddress, Uri.EscapeDataString(Properties.Settings.Default.UserName), Uri.EscapeDataString(Properties.Settings.Default.Password));
            error = string.Empty;

            var reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_Log_in_to_reader;
            return false;
        }




        /// <summary>
        /// Returns the kept tags from one query URL, or an empty list when the reply is empty or
        /// not valid XML.
        /// </summary>
        private List<RFIDTagInfo> ParseQueryResponse(string url)
        {
            var reply = HttpSend(url, false);
            List<RFIDTagInfo> tags = new List<RFIDTagInfo>();
            if (!string.IsNullOrEmpty(reply))
            {
                XDocument xmlDoc = null;
                try
                {
                    xmlDoc = XDocument.Parse(reply);
                }
                catch { return tags; }

                // ReaderName is filled once, from the zone attribute of the first Pair element;
                // later replies do not change it once it is set.
                if (string.IsNullOrEmpty(ReaderName))
                {
                    var pair = xmlDoc.Descendants(pairName);
                    var zone = from o in pair
                               select o.Attribute(zoneName);
                    var zoneAttrib = zone.FirstOrDefault();
                    if (zoneAttrib != null)
                    {
                        ReaderName = zoneAttrib.Value;
                    }
                }

                // Each Tag element must carry raw, rssi and RPL attributes, or reading .Value
                // throws while the loop below enumerates the query; event is optional and becomes
                // an empty string.
                var tagsFound = from o in xmlDoc.Descendants(tagName)
                                select new { o, theEvent = o.Attribute(eventName) != null ? o.Attribute(eventName).Value : string.Empty }
                                    into a
                                    select new
                                    {
                                        TagNumber = a.o.Attribute(rawName).Value,
                                        Rssi = a.o.Attribute(rssiName).Value,
                                        Antenna = a.o.Attribute(antennaName).Value,
                                        a.theEvent,
                                        TimeStamp = a.o.Attribute(timeName)
                                    };

                foreach (var tag in tagsFound)
                {
                    int rssi = 0;
                    // A non-numeric RSSI leaves rssi at 0, because TryParse writes 0 on failure.
                    int.TryParse(tag.Rssi, out rssi);
                    // RPL holds comma-separated antenna numbers; "1,3" yields [1, 3].
                    var antList = tag.Antenna.Split(',');
                    List<int> antNumberList = new List<int>();
                    foreach (var r in antList)
                    {
                        // TryParse overwrites the initial 1 with 0 on failure, and 0 then falls to
                        // the default case, so unparseable and out-of-range entries both count as
                        // antenna 1.
                        int a = 1;
                        int.TryParse(r, out a);
                        antNumberList.Add(a);
                    }

                    // First and last seen use this machine's clock at parse time, not the reader's
                    // time attribute.
                    DateTime readTime = DateTime.Now;

                    RFIDTagInfo tagInfo = new RFIDTagInfo(tag.TagNumber);
                    tagInfo.FirstSeen = readTime;
                    tagInfo.LastSeen = readTime;
                    // The same RSSI goes to every listed antenna and LastAntenna ends as the last
                    // in the list: "3,1" sets Antenna3 and Antenna1 and leaves LastAntenna at 1.
                    foreach (var ant in antNumberList)
                    {
                        switch (ant)
                        {
                            case 2:
                                tagInfo.LastAntenna = 2;
                                tagInfo.Antenna2 = rssi; break;
                            case 3:
                                tagInfo.LastAntenna = 3;
                                tagInfo.Antenna3 = rssi; break;
                            case 4:
                                tagInfo.LastAntenna = 4;
                                tagInfo.Antenna4 = rssi; break;
                            default:
                                tagInfo.LastAntenna = 1;
                                tagInfo.Antenna1 = rssi; break;
                        }
                    }

                    // Tags without an event attribute are kept; tags with one are kept only for
                    // event "0" or "2", and all others are dropped.
                    if (!string.IsNullOrEmpty(tag.theEvent))
                    {
                        if (tag.theEvent == "0")
                        {
                            tags.Add(tagInfo);
                        }
                        else if (tag.theEvent == "2")
                        {
                            tags.Add(tagInfo);
                        }

                    }
                    else
                    {
                        tags.Add(tagInfo);
                    }
                }
            }

            return tags;
        }

        private static void TimerCallBack(object state)
        {

            XRReader reader = state as XRReader;
            if (reader != null)
            {
                // The flag is cleared after the query returns, including after a reboot triggered
                // inside it.
                if (!reader._querying)
                {
                    reader._querying = true;
                    reader.QueryReaderTags();
                    reader._querying = false;
                }
            }
        }

        /// <summary>
        /// Purging first means the first report holds only tags read after the start; due time 0
        /// fires the first tick at once. Before Initialize there is no timer, so only the purge
        /// happens.
        /// </summary>
        public void StartHarvesting()
        {


            PurgeTags();
            if (_pollingTimer != null)
                _pollingTimer.Change(0, _pollingInterval);
        }

        public void StopHarvesting()
        {

            if (_pollingTimer != null)
                _pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void PurgeTags()
        {

            PurgeReaderTags();
        }

        public void SuspendHarvesting()
        {
            StopHarvesting();
        }

        public void ResumeHarvesting()
        {
            StartHarvesting();
        }

        public string ReaderName { get; set; }
        public string IpAddress { get; set; }

        /// <summary>
        /// Repeated calls do nothing; only the timer is released, and listener registration is
        /// removed separately by DisposeLPR.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_pollingTimer != null)
                    this._pollingTimer.Dispose();
            }
        }

        /// <summary>
        /// Handlers run on the calling thread, which is a timer thread during polling; a throwing
        /// handler cannot stop the tick.
        /// </summary>
        private static void OnTagListChanged(XRReader reader, List<RFIDTagInfo> tags)
        {
            if (reader._tagListHandler != null)
            {
                try { reader._tagListHandler(reader, tags); }
                catch { } //we can't trust client handlers
            }
        }

        /// <summary>
        /// Up to five single-try sends, each followed by a 5-second sleep even when it succeeded,
        /// so success costs at least 5 s and total failure at least 25 s plus timeouts.
        /// </summary>
        public bool SetHostLink(string hostIp, out string error)
        {
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setHostLink&link=http://{1}:{2}/&notifyType=0",
                IpAddress,
                hostIp,
                Port);
            error = string.Empty;
            string reply = string.Empty;
            for (int i = 0; i < 5; i++)
            {
                reply = this.HttpSend(apiCall, 1);
                Thread.Sleep(5000);
                if (!string.IsNullOrEmpty(reply))
                    break;
            }
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_set_host_link;
            return false;
        }

        /// <summary>
        /// Sets five notification options in order and stops at the first empty reply, leaving
        /// earlier options applied; Threshold gets option 0, the others 1.
        /// </summary>
        private bool SetEventNotifications(out string error)
        {
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setNotifyOption&name=New Tag&option=1",
                IpAddress);
            error = string.Empty;
            var reply = this.HttpSend(apiCall);
            if (string.IsNullOrEmpty(reply))
            {
                error = ATRMessage.Unable_to_set_New_Tag_notification;
                return false;
            }

            apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setNotifyOption&name=Tag Not Visible&option=1",
                IpAddress);
            reply = this.HttpSend(apiCall);
            if (string.IsNullOrEmpty(reply))
            {
                error = ATRMessage.Unable_to_set_Tag_Not_Visible_notification;
                return false;
            }

            apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setNotifyOption&name=Visibility Changed&option=1",
                IpAddress);
            reply = this.HttpSend(apiCall);
            if (string.IsNullOrEmpty(reply))
            {
                error = ATRMessage.Unable_to_set_Visibility_Changed_notification;
                return false;
            }

            apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setNotifyOption&name=Threshold&option=0",
                IpAddress);
            reply = this.HttpSend(apiCall);
            if (string.IsNullOrEmpty(reply))
            {
                error = ATRMessage.Unable_to_set_Threshold_notification;
                return false;
            }

            apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=setNotifyOption&name=Exception&option=1",
                IpAddress);
            reply = this.HttpSend(apiCall);
            if (string.IsNullOrEmpty(reply))
            {
                error = ATRMessage.Unable_to_set_Exception_notification;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the reader to write its current settings to its configuration file.
        /// </summary>
        private bool SaveReaderConfig(out string error)
        {
            var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=saveConfigFile", IpAddress);
            error = string.Empty;
            var reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_Save_Reader_Configuration;
            return false;
        }


        private void PurgeInvisible()
        {
            var cmd = string.Format("http://{0}/cgi-bin/coreProxy?oper=purgeTags", IpAddress);
            HttpSend(cmd);
        }

        /// <summary>
        /// If login fails it returns before clamping, storing or applying anything. Values are
        /// clamped to 0..100, so 150 becomes 100 and -5 becomes 0; the setting is saved only when
        /// it changes, and the per-antenna replies are ignored.
        /// </summary>
        public void SetTransmitPower(int value)
        {
            string error= string.Empty;
            if (!LogInFirst(out error))
                return;
            if (value > 100)
                value = 100;
            else if (value < 0)
                value = 0;

            if (Properties.Settings.Default.Gain != value)
            {
                Properties.Settings.Default.Gain = value;
                Properties.Settings.Default.Save();
            }
            SetAntennaPower(1, value);
            SetAntennaPower(2, value);
            SetAntennaPower(3, value);
            SetAntennaPower(4, value);
            SaveReaderConfig(out error);
            Logout(out error);

        }

        private void SetAntennaPower(int antenna, int power)
        {
            var cmd = string.Format("http://{0}/cgi-bin/consoleProxy?oper=addPort&port={1}&type=1&gain={2}", IpAddress, antenna, power);
            this.HttpSend(cmd);

        }

        /// <summary>
        /// Returns the stored setting; the reader itself is not queried.
        /// </summary>
        public int GetTransmitPower()
        {
            return Properties.Settings.Default.Gain;
        }
        /// <summary>
        /// Returns an empty string when login fails; otherwise the version body, after logging out.
        /// </summary>
        private string GetVersion()
        {
            string error = null;
            if (this.LogInFirst(out error))
            {
                var apiCall = string.Format("http://{0}/cgi-bin/coreProxy?oper=getVersion", IpAddress);

                var version = this.HttpSend(apiCall);
                Logout(out error);
                return version;
            }
            return string.Empty;


        }

        

        /// <summary>
        /// The || chain stops at the first failing step, whose error is logged; that path returns
        /// without logging out. Polling is disabled before the host link changes and re-enabled
        /// only after time and notifications are set.
        /// </summary>
        public virtual bool InitializeLPR(Func<DateTime> timeGetter)
        {
            XRListener.GlobalListener.RegisterReader(this);
            var myIP = GetMyIp();

            string error = string.Empty;

            if (!LogInFirst(out error)
                || !DisablePolling(out error)
                || !SetHostLink(myIP.ToString(), out error)
                || !this.SetReaderTime(timeGetter, out error)
                || !SetEventNotifications(out error)
                || !EnablePolling(out error)
                || !SaveReaderConfig(out error)
                )
            {
                MachineManager.OnDebugLogEvent(this, error);
                return false;
            }

            Logout(out error);

            return true;
        }

        internal IPAddress GetMyIp()
        {
            var hostName = Dns.GetHostName();
            var myIP = Dns.GetHostAddresses(hostName).Where(o => o.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).OrderByDescending(o => HowAlikeAreThey(o.ToString(), IpAddress)).FirstOrDefault();
            return myIP;
        }

        /// <summary>
        /// Compares characters, not octets: returns the count of leading positions that match, up
        /// to the shorter length.
        /// </summary>
        private static int HowAlikeAreThey(string a, string b)
        {
            int maxlength = Math.Min(a.Length, b.Length);
            int i;
            for (i = 0; i < maxlength; i++)
            {
                if (a[i] != b[i])
                    break;
            }
            return i;
        }

        

        /// <summary>
        /// A negative ping result means no response, and info then holds a message; otherwise info
        /// is the version reply, and success means it was not empty.
        /// </summary>
        public bool GetReaderInfo(out string info)
        {
            var pingResponse = MachineManager.PingIp(IpAddress);
            if (pingResponse < 0)
            {
                info = string.Format(ATRMessage.No_ping_response_from_0, IpAddress);
                return false;
            }

            info = GetVersion();


            return !string.IsNullOrEmpty(info);

        }

        /// <summary>
        /// Removes the registration keyed by IpAddress, so the address must not change between
        /// InitializeLPR and this call.
        /// </summary>
        public void DisposeLPR()
        {
            XRListener.GlobalListener._readers.TryRemove(this.IpAddress, out _);
        }
        private readonly static DateTime UnixUniversal = DateTime.Parse("01/01/1970");

        /// <summary>
        /// Element and attribute names that ParseQueryResponse looks up in the reader's XML
        /// replies.
        /// </summary>
        private readonly XName tagName = XName.Get("Tag");
        private readonly XName rawName = XName.Get("raw");
        private readonly XName rssiName = XName.Get("rssi");
        private readonly XName antennaName = XName.Get("RPL");
        private readonly XName eventName = XName.Get("event");
        private readonly XName timeName = XName.Get("time");
        private readonly XName pairName = XName.Get("Pair");
        private readonly XName zoneName = XName.Get("zone");

        /// <summary>
        /// Formats MMDDhhmm, then the four-digit year, a dot and seconds: month 3, day 7, 09:05:04
        /// gives "03070905", the year, then ".04". Hours come from DateTime.Hour, so they run 0 to
        /// 23.
        /// </summary>
        private bool SetReaderTime(Func<DateTime> timeGetter, out string error)
        {
            var timeNow = timeGetter();
            var dateString = String.Format("{0:00}{1:00}{2:00}{3:00}{4}.{5:00}",
                timeNow.Month,
                timeNow.Day,
                timeNow.Hour,
                timeNow.Minute,
                timeNow.Year,
                timeNow.Second
                );
            string apiCall = String.Format("http://{0}/cgi-bin/coreProxy?oper=setDateTime&input={1}", IpAddress, dateString);
            error = string.Empty;
            string reply = this.HttpSend(apiCall);
            if (!string.IsNullOrEmpty(reply))
                return true;

            error = ATRMessage.Unable_to_set_reader_time;
            return false;

        }

        public event EventHandler<TagReaderEventArgs> ReaderEvent;

        /// <summary>
        /// Sent to the reader in the host link URL as the port to call back on.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Cleared by any failed HTTP attempt and by a reboot; set by each forwarded tag report and
        /// by the result of Initialize.
        /// </summary>
        public bool ReaderOk { get; set; }
        public event EventHandler<DomesticTagRequestEventArgs> DomesticTagRequest;

    }
}
