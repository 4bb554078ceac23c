/*
 * Tests the display search and the network configuration, both by UDP broadcast inside the
 * isolated test network and by TCP commands on loopback. UdpPeer plays a display listening on UDP
 * port 20000 that answers from the peer address with text each test chooses. ScanReply builds the
 * display's search answer, and EthConfig builds the wired static configuration shared by three
 * tests. Both broadcast tests first call IsolatedNetwork.AssertIsolated and then set up a
 * UdpScanner aimed at port 20000. They wait on a ManualResetEvent set from the scanner's
 * callbacks, which run off the test thread. The TCP tests go through ProtocolRunner and a TcpPeer
 * that splits commands at CR LF.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TLOEditor.Communication;
using TLOEditor.Communication.Scanner;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// Search displays (job 5) and network configuration (job 10) by UDP broadcast in the private
    /// network of tests/run, and network configuration over TCP.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// The same MAC appears in the scan reply and in the configuration, so the broadcast test
        /// can pick out the confirmation by its MAC.
        /// </summary>
        private const string Mac = "00:1A:2B:3C:4D:5E";

        /// <summary>
        /// A display on UDP port 20000 of the peer address: it answers each datagram the test
        /// accepts from its own address, as a display does.
        /// </summary>
        private sealed class UdpPeer : IDisposable
        {
            /// <summary>
            /// Bound to every local address on port 20000, so broadcasts to that port reach it.
            /// </summary>
            private readonly UdpClient _receiver = new UdpClient(new IPEndPoint(IPAddress.Any, 20000));
            /// <summary>
            /// Replies leave from a second socket bound to the peer address, so the sender seen by
            /// the scanner is the peer address. The tests assert this address as the device's
            /// IpAddr.
            /// </summary>
            private readonly UdpClient _sender = new UdpClient(new IPEndPoint(IPAddress.Parse(IsolatedNetwork.PeerAddress), 0));
            private readonly Thread _thread;

            public UdpPeer(Func<string, string> answer)
            {
                Requests = new ConcurrentQueue<string>();
                // The half-second receive timeout lets Serve wake up regularly and notice _stop.
                // Without it, Dispose would block in Join until some datagram arrived.
                _receiver.Client.ReceiveTimeout = 500;
                _thread = new Thread(() => Serve(answer)) { IsBackground = true };
                _thread.Start();
            }

            public ConcurrentQueue<string> Requests { get; private set; }

            /// <summary>
            /// Written by Dispose on the test thread and read by the serving thread; volatile keeps
            /// the loop from missing the change.
            /// </summary>
            private volatile bool _stop;

            private void Serve(Func<string, string> answer)
            {
                while (!_stop)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try
                    {
                        // Receive fills remote with the sender's endpoint, which is where the
                        // reply is sent.
                        data = _receiver.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        // A receive timeout surfaces as SocketException, and the loop simply goes
                        // round again to check _stop.
                        continue;
                    }
                    string request = Encoding.ASCII.GetString(data);
                    Requests.Enqueue(request);
                    // A null answer sends nothing, so datagrams the test does not recognise go
                    // unanswered.
                    string reply = answer(request);
                    if (reply != null)
                    {
                        byte[] replyData = Encoding.ASCII.GetBytes(reply);
                        _sender.Send(replyData, replyData.Length, remote);
                    }
                }
            }

            /// <summary>
            /// The loop is stopped and the thread joined, at most about one receive timeout later,
            /// before either socket is closed. This way Serve never touches a closed socket.
            /// </summary>
            public void Dispose()
            {
                _stop = true;
                _thread.Join();
                _receiver.Close();
                _sender.Close();
            }
        }

        /// <summary>
        /// A full search reply in comma-separated key=value form: it starts with the SCAN_TOKEN
        /// info and ends with &lt;&lt;EOT. The Ethernet address is the parameter, so the search
        /// test can make it equal to the sender address and expect the ETH interface.
        /// </summary>
        private static string ScanReply(string ipEth)
        {
            return "info=" + TLOScanTokens.SCAN_TOKEN + ",version=B414,devicename=tlo-1,alias=Platform 1," +
                "mac_eth=" + Mac + ",ip_eth=" + ipEth + ",netmask_eth=255.255.255.0,gw_eth=0.0.0.0,dns1_eth=0.0.0.0,dns2_eth=0.0.0.0,mode_eth=static," +
                "mac_wlan=00:1A:2B:3C:4D:5F,ip_wlan=0.0.0.0,netmask_wlan=0.0.0.0,gw_wlan=0.0.0.0,dns1_wlan=0.0.0.0,dns2_wlan=0.0.0.0,mode_wlan=dhcp,ssid_wlan=," +
                "ip_service=192.0.2.254,netmask_service=255.255.255.0,ip_ap=0.0.0.0,netmask_ap=0.0.0.0,wlan_available=false<<EOT";
        }

        [Fact]
        public void SearchDisplays_FindsTheDisplayOnItsEthernetInterface()
        {
            // Fails the test instead of broadcasting anywhere outside the isolated network.
            IsolatedNetwork.AssertIsolated();

            // Set up as SearchDispVM sets up its network scanner.
            UdpScanner scanner = new UdpScanner(20100, 20000);
            // The only broadcast payload is the scan request. The peer answers only a datagram
            // whose text equals it.
            scanner.BroadcastRequests = new List<byte[]>() { TLOScanTokens.ScanRequestBytes() };
            scanner.MultiIpAddr = false;
            scanner.ResponseParser = new TLOScanResponseParser();
            scanner.RequestRetry = 1;
            scanner.RequestWait = 1000;
            scanner.RequestWaitCount = 2;
            scanner.MaxResponseCount = 1000;

            ConcurrentQueue<TLOScanResponseEventArgs> responses = new ConcurrentQueue<TLOScanResponseEventArgs>();
            ManualResetEvent finished = new ManualResetEvent(false);
            // Callbacks arrive on scanner threads, so responses go into a concurrent queue and the
            // end of the scan is signalled through the event.
            scanner.Response += (s, e) => responses.Enqueue((TLOScanResponseEventArgs)e);
            scanner.ScanFinished += (s, e) => finished.Set();

            string request = Encoding.ASCII.GetString(TLOScanTokens.ScanRequestBytes());
            // The peer stays alive until ScanFinished or the 30-second limit, so its reply has
            // time to arrive before Dispose.
            using (UdpPeer peer = new UdpPeer(r => r == request ? ScanReply(IsolatedNetwork.PeerAddress) : null))
            {
                scanner.StartRequest();
                Assert.True(finished.WaitOne(30000), "scan did not finish");
            }

            // The interface comes out as ETH because the reply's Ethernet address equals the
            // address the reply came from. IpAddr, SubnetMask and MacAddr then follow the Ethernet
            // fields.
            TLOScanResponseEventArgs device = responses.First();
            Assert.Equal("Platform 1", device.Alias);
            Assert.Equal("B414", device.Version);
            Assert.Equal(TLOScanResponseEventArgs.NetInterface.ETH, device.GetNetInterface());
            Assert.Equal(IsolatedNetwork.PeerAddress, device.IpAddr);
            Assert.Equal("255.255.255.0", device.SubnetMask);
            Assert.Equal(Mac, device.MacAddr);
        }

        private static TLONetConfig EthConfig()
        {
            // As NetworkConfigVM.ConfigData builds it for a wired display with a static address.
            TLONetConfig config = new TLONetConfig();
            config.SetNetInterface(TLOScanResponseEventArgs.NetInterface.ETH);
            config.ConfigIp = "127.0.0.1";
            config.HostName = "tlo-2";
            config.Alias = "Platform 2";
            config.MacAddrEth = Mac;
            config.ModeEth = NetConfigData.IP_MODE.STATIC;
            config.IpAddrEth = "192.0.2.20";
            config.SubnetMaskEth = "255.255.255.0";
            config.GatewayEth = "";
            config.Dns1Eth = "192.0.2.53";
            return config;
        }

        [Fact]
        public void NetworkConfigBroadcast_DisplayConfirmsTheConfig()
        {
            IsolatedNetwork.AssertIsolated();
            // The configuration becomes one comma-separated message: mac and cmd first, then the
            // eth fields in the order mode, dns1, dns2, gateway, netmask, ip, then hostname and
            // alias. The alias's space is sent unquoted here.
            TLOUdpConfigData udpConfig = EthConfig().ToUdpConfig();
            string message = udpConfig.Serialize();
            Assert.Equal("mac=" + Mac + ",cmd=config,eth.mode=STATIC,eth.dns1=192.0.2.53,eth.dns2=0.0.0.0,eth.gateway=0.0.0.0," +
                "eth.netmask=255.255.255.0,eth.ip=192.0.2.20,hostname=tlo-2,alias=Platform 2", message);

            // Set up as NetworkConfigVM.InitUdpConfigurator and StartUdpNetConfig set it up.
            UdpScanner configurator = new UdpScanner(20100, 20000);
            configurator.BroadcastRequests = new List<byte[]>() { Encoding.ASCII.GetBytes(message) };
            configurator.MultiIpAddr = false;
            configurator.SingleRequestMode = false;
            configurator.ResponseParser = new TLOConfigResponseParser();
            configurator.RequestRetry = 1;
            configurator.RequestWait = 1000;
            configurator.RequestWaitCount = 10;
            configurator.MaxResponseCount = 1000;

            TLOConfigResponseEventArgs confirmed = null;
            ManualResetEvent responded = new ManualResetEvent(false);
            // Only a response carrying the configured MAC counts as the confirmation; any other
            // response is ignored.
            configurator.Response += (s, e) =>
            {
                TLOConfigResponseEventArgs args = (TLOConfigResponseEventArgs)e;
                if (args.Mac == udpConfig.MacAddr)
                {
                    confirmed = args;
                    responded.Set();
                }
            };

            // The peer answers the exact config text with a success reply naming the same MAC, and
            // ignores everything else.
            using (UdpPeer peer = new UdpPeer(r => r == message ? "cmd=config,mac=" + Mac + ",success=true" : null))
            {
                configurator.StartRequest();
                Assert.True(responded.WaitOne(15000), "no confirmation");
                // The configurator is stopped before the peer is disposed. Requests then shows
                // that the broadcast reached the display unchanged.
                configurator.StopRequest();
                Assert.Contains(message, peer.Requests);
            }

            Assert.True(confirmed.Success);
            Assert.Equal("config", confirmed.Command);
            // Success, Command and the sender address are taken from the confirmation; the sender
            // is the peer address.
            Assert.Equal(IsolatedNetwork.PeerAddress, confirmed.IpAddr);
        }

        [Fact]
        public void NetworkConfigTcp_SendsSetCommandsThenReset()
        {
            TLONetConfigProtocol protocol = new TLONetConfigProtocol();
            protocol.ConfigData = EthConfig().ToTcpConfig();

            // TcpPeer.Line ends each command at CR LF, and every command is answered with OK<<EOT.
            using (TcpPeer peer = new TcpPeer(TcpPeer.Line, cmd => "OK<<EOT"))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.True(result.Result, result.Error);
                // One set command per field, in the same order as the broadcast message, then
                // reset. The alias is quoted because of its space. Reset carries no CR LF, so the
                // peer records it only as leftover text when the client closes.
                Assert.Equal(new[]
                {
                    "set eth.mode STATIC\r\n", "set eth.dns1 192.0.2.53\r\n", "set eth.dns2 0.0.0.0\r\n",
                    "set eth.gateway 0.0.0.0\r\n", "set eth.netmask 255.255.255.0\r\n", "set eth.ip 192.0.2.20\r\n",
                    "set hostname tlo-2\r\n", "set alias \"Platform 2\"\r\n", "reset",
                }, peer.Commands);
            }
            Assert.Equal(TransferResult.Success, protocol.Result);

            // A WLAN passphrase with a space stays one value, as the SSID does.
            TLONetConfig wlan = EthConfig();
            // Switching to WLAN makes the TCP configuration send wlan fields. The SSID and the
            // passphrase each stay one quoted value despite their spaces.
            wlan.SetNetInterface(TLOScanResponseEventArgs.NetInterface.WLAN);
            wlan.ModeWlan = NetConfigData.IP_MODE.DHCP;
            wlan.SSIDWlan = "Depot net";
            wlan.Password = "two words";
            protocol = new TLONetConfigProtocol() { ConfigData = wlan.ToTcpConfig() };
            using (TcpPeer peer = new TcpPeer(TcpPeer.Line, cmd => "OK<<EOT"))
            {
                Assert.True(ProtocolRunner.Run(protocol, peer).Result);
                Assert.Contains("set wlan.passphrase \"two words\"\r\n", peer.Commands);
                Assert.Contains("set wlan.ssid \"Depot net\"\r\n", peer.Commands);
            }
        }

        [Fact]
        public void NetworkConfigTcp_ErrorReplyGivesTxAckErr()
        {
            TLONetConfigProtocol protocol = new TLONetConfigProtocol();
            protocol.ConfigData = EthConfig().ToTcpConfig();

            // Only the eth.ip command is refused. The text after "ERROR:" becomes the error
            // message, leading space included, and the run fails.
            using (TcpPeer peer = new TcpPeer(TcpPeer.Line, cmd => cmd.StartsWith("set eth.ip") ? "ERROR: address in use<<EOT" : "OK<<EOT"))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.False(result.Result);
            }
            // Exactly one error is recorded, naming the full refused command with its CR LF. The
            // commands answered OK add none.
            Assert.Equal(TransferResult.TxAckErr, protocol.Result);
            ComJobCmdError error = Assert.Single(protocol.ErrList);
            Assert.Equal("set eth.ip 192.0.2.20\r\n", error.Cmd);
            Assert.Equal(" address in use", error.ErrMsg);
        }
    }
}
