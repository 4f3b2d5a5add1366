/*
 * Runs one shared HTTP listener that XR readers call back into. RegisterReader records each reader
 * by IP address, adds a prefix for that reader's port on every local IPv4 address, starts the
 * listener and queues a background loop. The loop takes requests one at a time and passes each to
 * HandleContext. HandleContext answers "test" and "notify" paths with a minimal host
 * acknowledgement and, for notify, queues an event query on the matching reader. The _readers map
 * is the state shared between registration and request handling.
 */
using System;
using System.Threading;
using System.Net;
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using ValviVik.ATR.Hardware;

namespace MotorolaXRSeriesReader {
    public class XRListener  {

        HttpListener _listener;
        /// <summary>
        /// Only one listen loop holds this lock; any further queued loop fails TryEnter and returns
        /// at once.
        /// </summary>
        object _listenLocker = new object();
        ManualResetEvent _listenerWaiter = new ManualResetEvent(true);
        /// <summary>
        /// Keyed by reader IP address; registering another reader with the same address replaces
        /// the earlier entry.
        /// </summary>
        public ConcurrentDictionary<String, XRReader> _readers = new ConcurrentDictionary<string, XRReader>();

        private XRListener() {
            _listener = new HttpListener();
        }

        public static XRListener GlobalListener {
            get {
                return Creator._instance;
            }
        }

        /// <summary>
        /// The static constructor of this nested class creates the single instance the first time
        /// GlobalListener is read.
        /// </summary>
        private class Creator {
            public static readonly XRListener _instance;
            static Creator() {
                _instance = new XRListener();
            }

        }

        private void ListenThreadFunction(object state) {
            if (Monitor.TryEnter(_listenLocker)) {
                try {
                    while (_listener.IsListening) {
                        try {
                            // Blocks until a request arrives; an exception here, for example once
                            // the listener is stopped, ends the loop through the outer catch.
                            var context = _listener.GetContext();
                            try {
                                HandleContext(context);
                            } catch (Exception fail) {
                                // A failed request, such as a reader that disconnects while the
                                // acknowledgement is written, ends only that request.
                                MachineManager.OnDebugLogEvent(GlobalListener, String.Format("XR LISTENER REQUEST FAILED: {0}", fail.Message));
                            }
                        } catch {
                            //just exit 
                            break;
                        }
                    }
                    _listenerWaiter.Set();
                } finally {
                    Monitor.Exit(_listenLocker);
                }
            }
        }

        public void RegisterReader(XRReader reader) {
            _readers[reader.IpAddress] = reader;
            
            // Adds one prefix per local IPv4 address, so a reader on port 8080 on a host with two
            // IPv4 addresses adds two prefixes. The Contains check keeps readers that share a port
            // from adding the same prefix twice.
            foreach (var address in Dns.GetHostAddresses(Dns.GetHostName())) {
                if (address.AddressFamily == AddressFamily.InterNetwork) {
                    var ip = address.ToString();
                    var uri = String.Format("http://{0}:{1}/", ip, reader.Port);
                    if (!_listener.Prefixes.Contains(uri)) {
                        _listener.Prefixes.Add(uri);
                    }
                }
            }
            
            // The listener is started only once; later registrations just add their prefixes.
            if (!_listener.IsListening) {
                try {
                    _listener.Start();
                } catch (Exception fail) {
                    MachineManager.GlobalManager.OnMachineError("Unable to start HTTP LISTENER for MOTOROLA XR readers", fail);
                    // The failure is reported to the machine manager and then passed on to the
                    // caller, and no listen loop is queued.
                    throw fail;
                }
            }
            // Queued on every registration, but the lock lets only one loop run at a time.
            ThreadPool.QueueUserWorkItem(ListenThreadFunction);
        }

        static string MinimalHostAck() {
            return "<?xml version='1.0'?><Matrics><HostAck /></Matrics>";
        }

        static void HandleContext(HttpListenerContext context) {
            var path = context.Request.RawUrl;
            MachineManager.OnDebugLogEvent(GlobalListener, String.Format("{0} from {1}", path, context.Request.RemoteEndPoint));
            String body = string.Empty;
            bool notify = false;
            // Matching is by suffix, so "/test" and "/x/test" both match; any other path gets an
            // empty body.
            if (path.EndsWith("test", StringComparison.CurrentCultureIgnoreCase)) {
                body = MinimalHostAck();
            } else if (path.EndsWith("notify", StringComparison.CurrentCultureIgnoreCase)) {
                body = MinimalHostAck();
                notify = true;
            }
            // The response is written and closed before the reader lookup, so the reader gets its
            // acknowledgement whatever the lookup then does.
            var response = context.Response;
            var responseBytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = responseBytes.Length;
            var responseStream = response.OutputStream;
            responseStream.Write(responseBytes, 0, responseBytes.Length);
            responseStream.Close();

            // The remote IP without its port, which is the same form used as the key in _readers.
            var requestAddress = context.Request.RemoteEndPoint.Address.ToString();
            
            if (notify) {
                XRReader reader = null;
                if (GlobalListener._readers.ContainsKey(requestAddress)) {
                    reader = GlobalListener._readers[requestAddress];
                } else {
                    MachineManager.OnDebugLogEvent(GlobalListener, String.Format("RESPONSE RECEIVED FROM UNKNOWN READER {0}", requestAddress));
                    // An unknown reader gets a temporary object that is never added to _readers,
                    // and its tag changes go to rogue reporting.
                    reader = new XRReader();
                    reader.IpAddress = requestAddress;
                    reader.TagListChanged += RogueTagReader.RogueReport;
                }
                // QueryEvents runs on the thread pool so the listen loop can accept the next
                // request straight away.
                ThreadPool.QueueUserWorkItem(s => { var r = s as XRReader; if (r != null) { r.QueryEvents(); } }, reader);
            } else {
                MachineManager.OnDebugLogEvent(GlobalListener, String.Format("RESPONSE RECEIVED FROM UNKNOWN READER {0}", requestAddress));
            }
        }

    }
}
