using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TLOEditor.Communication;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// A display peer on loopback TCP: it collects received text until the test calls it a complete
    /// command and writes the answer the test gives for it. Text left when the client closes counts
    /// as a last command.
    /// </summary>
    internal sealed class TcpPeer : IDisposable
    {
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread _thread;

        public TcpPeer(Func<string, bool> complete, Func<string, string> answer)
        {
            Commands = new List<string>();
            _listener.Start();
            _thread = new Thread(() => Serve(complete, answer)) { IsBackground = true };
            _thread.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public List<string> Commands { get; private set; }

        /// <summary>
        /// Waits until the client has closed the connection.
        /// </summary>
        public List<string> WaitClosed()
        {
            Assert.True(_thread.Join(10000), "peer still connected");
            return Commands;
        }

        /// <summary>
        /// Complete once a line ends, for the monitor and network config commands.
        /// </summary>
        public static bool Line(string text)
        {
            return text.EndsWith("\r\n");
        }

        private void Serve(Func<string, bool> complete, Func<string, string> answer)
        {
            using (TcpClient client = _listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                string pending = "";
                byte[] buffer = new byte[4096];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending += Cp1252.GetString(buffer, 0, count);
                    if (complete(pending))
                    {
                        Commands.Add(pending);
                        string reply = answer(pending);
                        pending = "";
                        if (reply != null)
                        {
                            byte[] data = Cp1252.GetBytes(reply);
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
                if (pending != "")
                {
                    Commands.Add(pending);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    internal static class ProtocolRunner
    {
        /// <summary>
        /// Runs the protocol on a TcpCom to the peer, joined as CommunicationHandler.Transmit joins
        /// it, then closes the connection. Returns the Finished arguments.
        /// </summary>
        public static ComResultEventArgs Run(IComProtocolEx protocol, TcpPeer peer)
        {
            TcpCom channel = new TcpCom() { HostName = "127.0.0.1", Port = peer.Port };
            Assert.True(channel.Connect(), channel.ConnectError);

            ComResultEventArgs result = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            protocol.PacketSize = 1024;
            protocol.SetComChannels(new ComJobDispatcher[] { new ComJobDispatcher(channel) });
            protocol.Finished += (s, e) => { result = e; finished.Set(); };
            protocol.Start();

            Assert.True(finished.WaitOne(20000), "protocol did not finish");
            channel.Disconnect();
            peer.WaitClosed();
            return result;
        }
    }

    internal static class IsolatedNetwork
    {
        /// <summary>
        /// Broadcasting tests run only in the private namespace that tests/run makes: its only
        /// interfaces are lo and the veth pair tlotest0/tlotest1, and every IPv4 address is
        /// loopback or in 192.0.2.0/24, so nothing leaves this machine. Anywhere else they fail.
        /// </summary>
        public static void AssertIsolated()
        {
            List<IPAddress> addresses = new List<IPAddress>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                Assert.True(nic.Name == "lo" || nic.Name.StartsWith("tlotest"),
                    "Broadcast refused: interface " + nic.Name + " lies outside the test network; run tests/run.");
                addresses.AddRange(nic.GetIPProperties().UnicastAddresses.Select(info => info.Address)
                    .Where(address => address.AddressFamily == AddressFamily.InterNetwork));
            }
            foreach (IPAddress address in addresses)
            {
                Assert.True(IPAddress.IsLoopback(address) || address.ToString().StartsWith("192.0.2."),
                    "Broadcast refused: interface address " + address + " lies outside the test network; run tests/run.");
            }
            Assert.Contains(IPAddress.Parse(PeerAddress), addresses);
        }

        /// <summary>
        /// The display's end of the veth pair.
        /// </summary>
        public const string PeerAddress = "192.0.2.2";
    }
}
