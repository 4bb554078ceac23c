/*
 * Finds devices by broadcasting configured request packets from the IPv4 addresses of network
 * interfaces that are up, then polling for UDP replies on a background thread. Each reply goes to
 * a pluggable parser; valid ones raise Response, and a completed scan raises ScanFinished. A
 * caller sets the properties, subscribes to the events and calls StartRequest; setters throw while
 * the worker thread runs. Single-request mode sends, waits and reads one local address at a time,
 * while multiple-request mode opens one socket per interface, sends on all of them, then reads
 * them together. Both events are raised on the worker thread, and StopRequest aborts a scan
 * through a shared event that is checked between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace TLOEditor.Communication.Scanner
{
    class UdpScanner
    {
        /// <summary>
        /// Local port that each socket binds on its interface address, and therefore the port where
        /// replies are read.
        /// </summary>
        int _rxPort;
        /// <summary>
        /// Destination port of the broadcast packets.
        /// </summary>
        int _txPort;
        /// <summary>
        /// Non-null once a scan has started; the setters test IsAlive on it to reject changes
        /// during a scan.
        /// </summary>
        Thread _doRequestThread;
        /// <summary>
        /// Number of times the full set of request packets is sent from each address.
        /// </summary>
        int _requestRetry;
        /// <summary>
        /// Milliseconds slept before each read pass.
        /// </summary>
        int _requestWait;
        /// <summary>
        /// Read passes per send round, so with the defaults each round waits 2 × 2000 = 4000 ms.
        /// </summary>
        int _requestWaitCount;
        /// <summary>
        /// Cap on datagrams read in one pass; the leftovers stay queued until the next pass or
        /// until the socket closes.
        /// </summary>
        int _maxResponseCount;
        /// <summary>
        /// Only the single-request path reads this; false moves on to the next interface after the
        /// first IPv4 address that completes.
        /// </summary>
        bool _multiIpAddr;
        bool _singleRequestMode;
        IUdpResponseParser _responseParser;

        /// <summary>
        /// WaitOne(0) polls without blocking and resets the event when it sees the signal; every
        /// path that sees it returns immediately.
        /// </summary>
        AutoResetEvent _abortEvent = new AutoResetEvent(false);

        /// <summary>
        /// Every packet is sent in list order on each retry. With an empty list nothing is sent,
        /// but the wait passes still run.
        /// </summary>
        List<byte[]> _broadcastRequests = new List<byte[]>();

        public UdpScanner(int rxPort,int txPort)
        {
            // Only positivity is checked here; the upper port range is not checked.
            if (rxPort <= 0 || txPort <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Defaults: one send round, two 2-second waits, at most 100 reads per pass,
            // single-request mode, all addresses.
            RequestRetry = 1;
            RequestWait = 2000;
            RequestWaitCount = 2;
            MaxResponseCount = 100;
            SingleRequestMode = true;
            MultiIpAddr = true;

            _rxPort = rxPort;
            _txPort = txPort;

            LogMsg = new List<string>();
        }

        public int RequestRetry
        {
            get { return _requestRetry; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Retry");
                }

                // The worker thread reads these properties live, so changes are refused while it
                // runs; the same guard appears in every setter.
                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("Retry");
                }

                _requestRetry = value;
            }
        }

        public int RequestWait
        {
            get { return _requestWait; }
            set
            {
                // Zero is allowed and makes each pass read whatever has already arrived without
                // waiting.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("RequestWait");
                }

                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("RequestWait");
                }

                _requestWait = value;
            }
        }

        public int RequestWaitCount
        {
            get { return _requestWaitCount; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("RequestWaitCount");
                }

                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("RequestWaitCount");
                }
                _requestWaitCount = value;
            }
        }

        public int MaxResponseCount
        {
            get { return _maxResponseCount; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("MaxResponseCount");
                }

                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("MaxResponseCount");
                }
                _maxResponseCount = value;
            }
        }

        public bool MultiIpAddr
        {
            get { return _multiIpAddr; }
            set
            {
                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("MultiIpAddr");
                }
                _multiIpAddr = value;
            }
        }

        public bool SingleRequestMode
        {
            get { return _singleRequestMode; }
            set
            {
                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("SinglerequestMode");
                }
                _singleRequestMode = value;
            }
        }

        public List<byte[]> BroadcastRequests
        {
            // Returns the list itself, so packets can be added to it in place.
            get { return _broadcastRequests; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("BroadcastRequests");
                }
                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("BroadcastRequests");
                }
                _broadcastRequests = value;
            }
        }

        /// <summary>
        /// One parser instance handles every reply; HandleResponse sets RemoteIpAddr before calling
        /// Parse and reads Response afterwards.
        /// </summary>
        public IUdpResponseParser ResponseParser
        {
            get { return _responseParser; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ResponseParser");
                }
                if (_doRequestThread != null && _doRequestThread.IsAlive)
                {
                    throw new InvalidOperationException("ResponseParser");
                }
                _responseParser = value;
            }
        }

        /// <summary>
        /// Filled by the worker thread and cleared at each StartRequest.
        /// </summary>
        public List<string> LogMsg { get; private set; }



        public event EventHandler<UdpResponseEventArgs> Response;

        private void OnResponse(UdpResponseEventArgs e)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null invocation.
            EventHandler<UdpResponseEventArgs> handler = Response;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        public event EventHandler<UdpScanFinishedEventArgs> ScanFinished;

        /// <summary>
        /// Raised only when a scan runs to completion; an aborted scan returns without raising it.
        /// </summary>
        private void OnRequestDevFinished(UdpScanFinishedEventArgs e)
        {
            EventHandler<UdpScanFinishedEventArgs> handler = ScanFinished;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Blocks until the worker exits. Because the worker sleeps RequestWait between checks,
        /// this can take that long. With no scan started it does nothing.
        /// </summary>
        public void StopRequest()
        {
            if (_doRequestThread != null)
            {
                _abortEvent.Set();
                _doRequestThread.Join();
                _doRequestThread = null;
            }
        }

        public void StartRequest()
        {
            if (BroadcastRequests == null)
            {
                throw new ArgumentNullException("BroadcastRequests");
            }
            // The parser has no default value, so this catches a start before one was assigned.
            if (ResponseParser == null)
            {
                throw new ArgumentNullException("ResponseParser");
            }


            // Ends any earlier scan so that only one worker thread uses the sockets and LogMsg.
            StopRequest();
            // StopRequest can leave the event signalled if the earlier thread had already
            // finished, and this reset stops the new scan from aborting at once.
            _abortEvent.Reset();
            LogMsg.Clear();

            if (SingleRequestMode)
            {
                LogMsg.Add("Start scanning with SingleRequest Mode");
            }
            else
            {
                LogMsg.Add("Start scanning with MultipleRequest Mode");
            }


            _doRequestThread = new Thread(DoRequestThread);

            // A background thread does not keep the process alive when the application exits.
            _doRequestThread.IsBackground = true;
            _doRequestThread.Start();
        }


        private void DoRequestThread()
        {
            if (SingleRequestMode)
            {
                DoSingleRequests();
            }
            else
            {
                DoMultipleRequests();
            }
        }

        /// <summary>
        /// Walks interfaces in enumeration order and processes each IPv4 address in turn. A
        /// SocketException on one address, such as a failed bind, marks the result as Error,
        /// records the message and lets the scan continue.
        /// </summary>
        private void DoSingleRequests()
        {
            UdpScanFinishedEventArgs e = new UdpScanFinishedEventArgs(UdpScanResult.Success);

            foreach (NetworkInterface networkif in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (_abortEvent.WaitOne(0))
                {
                    LogMsg.Add("Scanning aborted");
                    return;
                }

                if (networkif.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties iPInterfaceProperties = networkif.GetIPProperties();

                    foreach (UnicastIPAddressInformation uniCast in iPInterfaceProperties.UnicastAddresses)
                    {
                        if (_abortEvent.WaitOne(0))
                        {
                            LogMsg.Add("Scanning aborted");
                            return;
                        }

                        if (uniCast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            try
                            {
                                // False means DoRequest saw the abort signal, so the scan ends
                                // without ScanFinished.
                                bool result = DoRequest(uniCast.Address);

                                if (result == false)
                                {
                                    return;
                                }

                                if (MultiIpAddr == false)
                                {
                                    // Leaves only this interface's address loop; the outer loop
                                    // continues with the next interface.
                                    break;
                                }
                            }
                            catch (SocketException se)
                            {
                                e.Result = UdpScanResult.Error;

                                string errorString = string.Format("IP {0}\r\nError {1}\r\n{2}\r\n", uniCast.Address.ToString(), se.ErrorCode, se.Message);

                                e.ErrMessage.Add(errorString);
                                LogMsg.Add(errorString);
                                continue;
                            }
                        }
                    }
                }
            }

            // Still raised when every address failed; in that case Result is Error and ErrMessage
            // lists each failure.
            OnRequestDevFinished(e);
        }


        /// <summary>
        /// Binds a client to localIp:_rxPort and runs RequestRetry send rounds, each followed by
        /// RequestWaitCount sleep-and-drain passes; with the defaults one address takes about 4000
        /// ms. The using block closes the socket on every exit, including an abort or an exception.
        /// </summary>
        private bool DoRequest(IPAddress localIp)
        {

            int i = 0;
            int j = 0;


            IPEndPoint localIPEndPoint = new IPEndPoint(localIp, _rxPort);

            LogMsg.Add(String.Format("Request Local Interface {0}", localIPEndPoint.ToString()));

            using (UdpClient broadcastClient = new UdpClient(localIPEndPoint))
            {
                IPEndPoint broadcastIPEndPoint = new IPEndPoint(IPAddress.Broadcast, _txPort);
                // Any/0 is only a placeholder; each Receive overwrites it with the sender's
                // endpoint.
                IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);

                while (i < RequestRetry)
                {
                    if (_abortEvent.WaitOne(0))
                    {
                        LogMsg.Add("Scanning aborted");
                        return false;
                    }


                    i++;

                    foreach (byte[] send in BroadcastRequests)
                    {
                        broadcastClient.Send(send, send.Length, broadcastIPEndPoint);
                        // Leaves a 1 ms gap between consecutive packets.
                        Thread.Sleep(1);
                    }
                    LogMsg.Add("DoRequest IP: " + localIp.ToString());

                    j = 0;
                    while (j < RequestWaitCount)
                    {
                        // Sleeping comes before the abort check, so a stop request can wait up to
                        // RequestWait milliseconds.
                        Thread.Sleep(RequestWait);

                        j++;

                        if (_abortEvent.WaitOne(0))
                        {
                            LogMsg.Add("Scanning aborted");
                            return false;
                        }


                        int k = 0;
                        // Reads only datagrams already queued, so the loop never blocks in
                        // Receive.
                        while (broadcastClient.Available > 0)
                        {
                            k++;

                            byte[] receivedData = broadcastClient.Receive(ref remoteIPEndPoint);

                            HandleResponse(receivedData, remoteIPEndPoint);


                            // k restarts every pass: with a cap of 100 and 150 queued datagrams,
                            // 100 are read now and 50 in the next pass.
                            if (k >= MaxResponseCount)
                            {
                                break;
                            }
                        }
                    }
                }


                return true;
            }

        }


        /// <summary>
        /// Collects the address lists of interfaces that are up, sends from one socket per
        /// interface, then runs RequestWaitCount passes that drain every socket. Socket errors here
        /// are swallowed, so a completed scan always reports Success.
        /// </summary>
        private void DoMultipleRequests()
        {
            UdpScanFinishedEventArgs e = new UdpScanFinishedEventArgs(UdpScanResult.Success);


            List<UnicastIPAddressInformationCollection> ipAddressCollections = new List<UnicastIPAddressInformationCollection>();

            foreach (NetworkInterface networkif in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkif.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties iPInterfaceProperties = networkif.GetIPProperties();
                    ipAddressCollections.Add(iPInterfaceProperties.UnicastAddresses);
                }
            }

            // The returned clients stay open for the read passes, and this method owns them until
            // CleanUp.
            List<UdpClient> broadcastClients = DoRequest(ipAddressCollections);



            IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);

            int j = 0;
            while (j < RequestWaitCount)
            {
                Thread.Sleep(RequestWait);

                j++;

                if (_abortEvent.WaitOne(0))
                {
                    LogMsg.Add("Scanning aborted");
                    CleanUp(broadcastClients);
                    return;
                }


                // i is shared by all sockets in a pass: with a cap of 100, once the first socket
                // reads 100, each later socket reads one datagram, reaching 101, before the check
                // breaks.
                int i = 0;
                foreach (UdpClient broadcastClient in broadcastClients)
                {
                    if (_abortEvent.WaitOne(0))
                    {
                        LogMsg.Add("Scanning aborted");
                        CleanUp(broadcastClients);
                        return;
                    }

                    // A SocketException ends reading from this socket for the current pass only;
                    // the other sockets are still read.
                    try
                    {
                        while (broadcastClient.Available > 0)
                        {
                            i++;

                            byte[] receivedData = broadcastClient.Receive(ref remoteIPEndPoint);

                            HandleResponse(receivedData, remoteIPEndPoint);

                            if (i >= MaxResponseCount)
                            {
                                break;
                            }

                            if (_abortEvent.WaitOne(0))
                            {
                                LogMsg.Add("Scanning aborted");
                                CleanUp(broadcastClients);
                                return;
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }
            }


            // Sockets are closed before ScanFinished fires, so the ports are released when
            // handlers run.
            CleanUp(broadcastClients);

            OnRequestDevFinished(e);
        }

        /// <summary>
        /// For each interface it uses only the first IPv4 address, success or failure, and sends
        /// every retry round back to back with no waiting in between. A client that fails is
        /// disposed and leaves that interface out.
        /// </summary>
        private List<UdpClient> DoRequest(List<UnicastIPAddressInformationCollection> ipAddressCollections)
        {
            List<UdpClient> broadcastClients = new List<UdpClient>();

            foreach (UnicastIPAddressInformationCollection ipAddressCollection in ipAddressCollections)
            {
                foreach (UnicastIPAddressInformation ipAddr in ipAddressCollection)
                {
                    if (ipAddr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {

                        IPEndPoint localIPEndPoint = new IPEndPoint(ipAddr.Address, _rxPort);
                        LogMsg.Add(String.Format("Request Local Interface {0}", localIPEndPoint.ToString()));


                        UdpClient broadcastClient = null;

                        try
                        {
                            broadcastClient = new UdpClient(localIPEndPoint);
                            IPEndPoint broadcastIPEndPoint = new IPEndPoint(IPAddress.Broadcast, _txPort);

                            int i = 0;
                            while (i < RequestRetry)
                            {
                                i++;

                                foreach (byte[] send in BroadcastRequests)
                                {
                                    broadcastClient.Send(send, send.Length, broadcastIPEndPoint);
                                    Thread.Sleep(1);
                                }
                                LogMsg.Add("DoRequest IP: " + ipAddr.Address.ToString());
                            }

                            broadcastClients.Add(broadcastClient);
                            break;
                        }
                        catch (SocketException)
                        {
                            if (broadcastClient != null)
                            {
                                broadcastClient.Dispose();
                            }
                            break;
                        }
                    }
                }
            }

            return broadcastClients;
        }


        private void HandleResponse(byte[] rxBytes, IPEndPoint remoteIpEndPoint)
        {
            // Set before Parse so the parser can attach the sender's address to the result.
            ResponseParser.RemoteIpAddr = remoteIpEndPoint.Address.ToString();

            if (ResponseParser.Parse(rxBytes))
            {
                UdpResponseEventArgs response = ResponseParser.Response;
                LogMsg.Add(String.Format("Response from {0}", remoteIpEndPoint.ToString()));
                OnResponse(response);
            }
            else
            {
                LogMsg.Add(String.Format("Invalid Response from {0}", remoteIpEndPoint.ToString()));
                // On failure the parser's Error text is logged after the sender line.
                LogMsg.Add(ResponseParser.Error);
            }

        }

        /// <summary>
        /// Each socket is closed inside its own try, so a SocketException on one does not stop the
        /// rest from being released.
        /// </summary>
        private void CleanUp(List<UdpClient> udpClients)
        {
            foreach (UdpClient udpClient in udpClients)
            {
                try
                {
                    udpClient.Close();
                    udpClient.Dispose();
                }
                catch (SocketException)
                {
                }
            }
        }
    }


    /// <summary>
    /// Base for parsed replies. IpAddr and MacAddr are get-only with no value set here, so they
    /// stay null unless a subclass overrides them; RemoteIpAddr and Info start as empty strings.
    /// </summary>
    [Serializable]
    public abstract class UdpResponseEventArgs : EventArgs
    {
        public UdpResponseEventArgs()
        {
            RemoteIpAddr = "";
            Info = "";
        }

        public virtual String IpAddr { get; }

        public virtual string MacAddr { get; }

        public virtual string RemoteIpAddr { get; set; }

        public virtual string Info { get; set; }
    }
}
