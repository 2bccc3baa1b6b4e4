/*
 * Runs a set of network reachability checks and keeps each outcome as a boolean that the read-only
 * properties expose. Run resets every result and loads the settings file. Only if that load
 * succeeds does it call the tests in a fixed order, each blocking the calling thread until it
 * finishes or times out. The version-file, tracker and torrent-client tests take their targets
 * from the loaded settings. The LPD and UPnP tests send UDP multicast probes and wait for a reply,
 * and the CDN test probes caller-supplied addresses over HTTP and keeps the ones that fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Valdemex.Utils
{
    public class Diagnose
    {

        private bool _lpdOk;
        private bool _upnpOk;
        private bool _trackerOk;
        private IniFile m_ini;

        /// <summary>
        /// One field holds several results: its members back IsVersionFileOK, IsTorrentClientOK,
        /// IsCdnUrlsOK and BadCdnUrls, and TestVersionFile, TestTorrentClient and TestCdnUrls each
        /// write one of them.
        /// </summary>
        private SingleApplication.Ⴜ _torrentClientOk;

        public bool IsVersionFileOK
        {
            get
            {
                return _torrentClientOk.Ⴍ;
            }
        }

        public bool IsLpdOK
        {
            get
            {
                return _lpdOk;
            }
        }

        public bool IsUpnpOK
        {
            get
            {
                return _upnpOk;
            }
        }

        public bool IsTrackerOK
        {
            get
            {
                return _trackerOk;
            }
        }

        public bool IsTorrentClientOK
        {
            get
            {
                return _torrentClientOk.Ⴀ;
            }
        }

        public bool IsCdnUrlsOK
        {
            get
            {
                return _torrentClientOk.Ⴃ;
            }
        }

        public List<String> BadCdnUrls
        {
            get
            {
                return _torrentClientOk.Ⴓ;
            }
        }

        public Diagnose()
        {
            // The bad-address list is created once here, and Run only clears it, so BadCdnUrls
            // hands out the same list object across runs.
            _torrentClientOk.Ⴓ = new List<string>();
            // The constructor only records the path; the file is read each time Run calls Load.
            m_ini = new IniFile(NoSystemMenuException.Ⴓ(6, 783377152, 12));
        }

        /// <summary>
        /// Every flag and the bad-address list are cleared before the settings are loaded, so a
        /// failed load returns false with all checks reading as not OK rather than keeping results
        /// from an earlier run.
        /// </summary>
        public bool Run(ref List<string> cdnUrls)
        {
            {
               this._torrentClientOk.Ⴍ = false;
               _lpdOk = false;
            }
            {
               _upnpOk = false;
               _trackerOk = false;
               this._torrentClientOk.Ⴀ = false;
            }
            {
               this._torrentClientOk.Ⴃ = false;
               this._torrentClientOk.Ⴓ.Clear();
            }
            if (!m_ini.Load())
            {
                {
                   return false;
                }
            }
            // The order matters only for timing, since the tests share no state; the LPD and UPnP
            // probes alone can add several seconds when nothing answers.
            TestVersionFile();
            TestTracker();
            TestTorrentClient();
            TestLPD();
            TestUPnP();
            TestCdnUrls(ref cdnUrls);
            return true;
        }

        /// <summary>
        /// A URL counts as reachable as soon as OpenRead returns a response stream, which is
        /// disposed unread; any exception, such as a bad URL, a refused connection or an HTTP error
        /// status, is swallowed and yields false. Requests go through the system proxy settings.
        /// </summary>
        public static bool TestURL(string url)
        {
            bool result = false;
            WebClient client = new System.Net.WebClient();
            try
            {
                client.Proxy = WebRequest.GetSystemWebProxy();

                using (Stream stream = client.OpenRead(url))
                {
                    result = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (client is WebClient)
                {
                    (client as WebClient).Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// IsCdnUrlsOK becomes true if at least one address answers, and every failing address is
        /// added to BadCdnUrls. For example, with three addresses where only the second fails, the
        /// flag is true and the list holds just the second. A null list leaves the flag false and
        /// the list empty.
        /// </summary>
        protected void TestCdnUrls(ref List<string> cdnUrls)
        {
            if (cdnUrls != null)
            {
                foreach (object url in cdnUrls)
                {
                    {
                       if (!TestURL(url as string))
                       {
                          {
                             this._torrentClientOk.Ⴓ.Add(url as string);
                             continue;
                          }
                       }
                       _torrentClientOk.Ⴃ = true;
                    }
                }
            }
        }

        /// <summary>
        /// GetValue falls back to its default when the section or key is missing, so the test still
        /// runs against that default address.
        /// </summary>
        protected void TestVersionFile()
        {
            _torrentClientOk.Ⴍ = TestURL((string)m_ini.GetValue(NoSystemMenuException.Ⴓ(8, 783377213, 10), NoSystemMenuException.Ⴓ(4, 783377209, 3), NoSystemMenuException.Ⴓ(2, 783376531, 0)));
        }

        /// <summary>
        /// Sends an announcement from one socket to the multicast endpoint on port 6771 while a
        /// second socket, bound to the same port and joined to the group, listens for it. The check
        /// passes only if the datagram received contains this run's marker, so another peer's
        /// traffic does not count. Only one datagram is read, so the marker must be in the first
        /// one to arrive.
        /// </summary>
        protected void TestLPD()
        {
            bool joined = false;
            System.Guid guid = System.Guid.NewGuid();
            // NewGuid makes the marker unique per run, so a reply left over from an earlier run
            // cannot match.
            string magicMarker = guid.ToString() + NoSystemMenuException.Ⴓ(7, 783377235, 10);
            System.Net.Sockets.UdpClient sockC1 = new System.Net.Sockets.UdpClient();
            System.Net.Sockets.UdpClient sockC2 = new System.Net.Sockets.UdpClient();
            System.Net.IPEndPoint ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(NoSystemMenuException.Ⴓ(6, 783377188, 14)), 6771);
            System.Net.IPEndPoint remoteEp = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 6771);
            string message = string.Format(NoSystemMenuException.Ⴓ(4, 783377241, 3), 13888, magicMarker);
            byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(message);
            try
            {
                // ReuseAddress lets this socket bind port 6771 even when another program on the
                // machine already listens there.
                sockC2.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                sockC2.Client.Bind(remoteEp);
                // Without a reply in 1.5 seconds the read throws and the check fails, as in TestUPnP.
                sockC2.Client.ReceiveTimeout = 1500;
                sockC2.JoinMulticastGroup(System.Net.IPAddress.Parse(NoSystemMenuException.Ⴓ(1, 783377187, 9)));
                // The flag lets the finally block drop the group membership only when the join
                // actually succeeded.
                joined = true;
                sockC1.Send(bytes, bytes.Length, ep);
                // The read starts one second after the send and then waits up to 1.5 seconds, so a
                // failing check takes about 2.5 seconds.
                System.Threading.Thread.Sleep(1000);
                byte[] inbuf = sockC2.Receive(ref remoteEp);
                string result = System.Text.Encoding.ASCII.GetString(inbuf);
                int indexOf = result.IndexOf(magicMarker);
                if (indexOf != -1)
                {
                    _lpdOk = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (joined)
                {
                    sockC2.DropMulticastGroup(System.Net.IPAddress.Parse(NoSystemMenuException.Ⴓ(7, 783377189, 14)));
                }
                sockC1.Close();
                sockC2.Close();
            }
        }

        /// <summary>
        /// Sends a discovery request to the multicast endpoint on port 1900, looks in the reply for
        /// a header line with a given prefix, and downloads the address after that line's first
        /// colon. _upnpOk is set only if the downloaded text holds a given string followed by a
        /// begin marker and an end marker. A stage that finds nothing returns early, leaving the
        /// flag false.
        /// </summary>
        protected void TestUPnP()
        {
            string upnpMsg = NoSystemMenuException.Ⴓ(0, 783376529, 3);
            string headers = NoSystemMenuException.Ⴓ(2, 783377548, 7);
            Socket sock = null;
            System.Net.IPEndPoint ipEndpoint = null;
            try
            {
                sock = new
                    System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                ipEndpoint = new
                    System.Net.IPEndPoint(System.Net.IPAddress.Parse(NoSystemMenuException.Ⴓ(7, 783377426, 12)), 1900);
                // With no reply in 1.5 seconds ReceiveFrom throws, and the catch leaves upnpMsg at
                // its initial value.
                sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 1500);
                byte[] BytesForData = System.Text.Encoding.ASCII.GetBytes(headers);

                sock.SendTo(BytesForData, BytesForData.Length, System.Net.Sockets.SocketFlags.None, ipEndpoint);

                System.Net.IPEndPoint msgReplyAddr = new
                    System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                EndPoint epSender = (EndPoint)msgReplyAddr;
                // Only the first 1024 bytes of a reply are kept, and GetString decodes the whole
                // buffer, including any zero bytes after the reply.
                byte[] receiveBuf = new byte[1024];

                sock.ReceiveFrom(receiveBuf, ref epSender);
                upnpMsg = System.Text.Encoding.ASCII.GetString(receiveBuf);
            }
            catch
            {
            }
            finally
            {
                sock.Close();
            }
            if (upnpMsg.Length == 0)
            {
                return;
            }

            string location = NoSystemMenuException.Ⴓ(3, 783376530, 4);
            // RemoveEmptyEntries drops the empty items that blank lines between headers would
            // otherwise produce.
            string[] splitted = upnpMsg.Split(new string[] { DateTimeUtils.Ⴅ('À', 209) }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string val in splitted)
            {
                // Lowercasing makes the prefix match regardless of the header's case.
                if (val.ToLower().StartsWith(NoSystemMenuException.Ⴓ(8, 783377411, 2)))
                {
                    // Only the first colon splits the line, so later colons stay in the value: "X:
                    // a:b" yields " a:b".
                    location = val.Substring(val.IndexOf(':') + 1);
                    break;
                }
            }

            if (location.Length == 0)
            {
                return;
            }

            string result = NoSystemMenuException.Ⴓ(6, 783376535, 14);
            // A failed download is swallowed, leaving result at its initial value.
            using (System.Net.WebClient client = new System.Net.WebClient() { })
            {
                try
                {
                    result = client.DownloadString(location);
                }
                catch
                {
                }
            }

            if (result.Length == 0)
            {
                return;
            }

            var linehUrl = NoSystemMenuException.Ⴓ(1, 783377469, 0);
            var hasLinehApp = result.IndexOf(linehUrl);
            if (-1 == hasLinehApp)
            {
                return;
            }
            // Cutting result at the found string means the begin and end markers are searched only
            // after it.
            result = result.Substring(hasLinehApp);
            var begin = NoSystemMenuException.Ⴓ(4, 783377483, 6);
            var end = NoSystemMenuException.Ⴓ(0, 783377794, 12);
            result = result.Substring(result.IndexOf(begin) + begin.Length);

            var endIndex = result.IndexOf(end);
            if (-1 == endIndex)
            {
                return;
            }
            result = result.Substring(0, endIndex);
            _upnpOk = true;
        }

        protected void TestTracker()
        {
            // Same pattern as TestVersionFile: the settings value, or its default, is probed with
            // TestURL.
            _trackerOk = TestURL((string)m_ini.GetValue(NoSystemMenuException.Ⴓ(5, 783377200, 15), NoSystemMenuException.Ⴓ(6, 783377844, 7), NoSystemMenuException.Ⴓ(5, 783376532, 0)));
        }

        protected void TestTorrentClient()
        {
            // The value is expected as host and port joined by a colon; for example
            // "localhost:6881" gives host "localhost" and port 6881, and a value without a colon
            // returns early with the flag false.
            string torrentClient = (string)
                    m_ini.GetValue(NoSystemMenuException.Ⴓ(0, 783377205, 6), NoSystemMenuException.Ⴓ(8, 783377844, 10), NoSystemMenuException.Ⴓ(3, 783376530, 2));
            int peerIdEnd = torrentClient.IndexOf(':');
            if (-1 == peerIdEnd)
            {
                return;
            }
            string
                torrentClientName = torrentClient.Substring(0, peerIdEnd);
            int torrentClientPort = System.Convert.ToInt32(torrentClient.Substring(peerIdEnd + 1));

            using (var clientC = new TcpClient())
            {
                try
                {
                    // The flag is set only when the TCP connect succeeds; the using block then
                    // closes the connection.
                    clientC.Connect(torrentClientName, torrentClientPort);
                    _torrentClientOk.Ⴀ = true;
                }
                catch
                {
                }
            }
        }
    }
}
