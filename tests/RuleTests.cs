/*
 * Pins down the lower-level rules the jobs depend on, with no network peer. A fake channel stands
 * in where a channel is needed. Deserialize runs text through TLODataSerializer as a stream for
 * the parser tests. PropertyJob and the MultiEot test check when a reply counts as complete and
 * how much of it is kept. LoopChannel confirms each sent packet at once and delivers a reply only
 * when Answer is called, so the dispatcher tests control the timing. The remaining tests cover COM
 * port sorting, the address, mask and key/value checks for scan replies, and which interface a
 * scan reply is taken to come from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TLOEditor.Communication;
using TLOEditor.Communication.Scanner;
using TLOEditor.Components.Helper;
using TLOEditor.Components.TLOData;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the value parser, reply completion, the job dispatcher, port
    /// order and the scan reply checks.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The code page the property jobs below are created with, 1252, used to turn chunks and
        /// replies into bytes and back.
        /// </summary>
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        private static object Deserialize(string text, Type type)
        {
            // As TLOLayoutCreator.CreateLayoutElementFromValue reads a layout object.
            MemoryStream stream = new MemoryStream();
            // The writer is flushed and the stream rewound so the serializer reads the whole text
            // from the start. Without Flush the text would still sit in the writer's buffer.
            StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
            writer.Write(text);
            writer.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            // The target type is passed by its full name.
            return new TLODataSerializer().Deserialize(stream, type.FullName);
        }

        // The sample strings of ComCmdHandler (TLOString33, 36 and TLOStringErr1, 2, 4 to 9).
        [Theory]
        [InlineData(@"Mainline = { Divider = 06  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = 06;Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        public void Parser_WellFormedObjectIsRead(string text)
        {
            // Spaces around names, values and ';', a leading zero in 06, and no space after ';'
            // are all accepted; 06 reads as 6.
            TLOText tloText = (TLOText)Deserialize(text, typeof(TLOText));

            Assert.Equal(6, tloText.Divider);
            Assert.Equal(0x3F, tloText.Colors.Fg);
        }

        /// <summary>
        /// Each sample breaks one rule: a missing ';' between members, a missing '{', a space
        /// inside a name, text after a closing quote, an unclosed quote, a stray quote after a
        /// value, an empty quoted string before a value, or quoted text followed by more
        /// characters. Every one must throw rather than yield a partial object.
        /// </summary>
        [Theory]
        [InlineData(@"Mainline = { Divider = 06 Colors = { Fg = 0x3F; Bg = 0x00; } } ")]
        [InlineData(@"Mainline = { Divider = 06; Colors = Fg = 0x3F; Bg = 0x00; } } ")]
        [InlineData(@"Mainline = { Divi  der = 06; Colors = { Fg = 0x3F; Bg = 0x00; } } ")]
        [InlineData(@"Mainline = { Divider = ""0 { 6}"" a  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = ""0 { 6}  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = 06""; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = """"06; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = ""a ""bc""; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        public void Parser_MalformedObjectIsRefused(string text)
        {
            Assert.Throws<InvalidOperationException>(() => Deserialize(text, typeof(TLOText)));
        }

        // TLOString34 and 35: braces inside quotes belong to the value, and a quoted value does
        // not fit an int property.
        [Theory]
        [InlineData(@"Mainline = { Divider = ""0{6}""  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        [InlineData(@"Mainline = { Divider = ""0 { 6}""  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ")]
        public void Parser_QuotedBracesStayInTheValue(string text)
        {
            // As TLOFailure the same text parses, with the quoted braces kept inside the value. As
            // TLOText the quoted value meets the int Divider and throws with a message starting
            // "Value type mismatch".
            Assert.IsType<TLOFailure>(Deserialize(text, typeof(TLOFailure)));
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => Deserialize(text, typeof(TLOText)));
            Assert.StartsWith("Value type mismatch 0", error.Message);
        }

        [Fact]
        public void Parser_SentTextReadsBackAndEmptyObjectListIsRead()
        {
            // A text as GetWriteTextComProtocol writes it, read back as HandleTLOPropertiesReaded
            // reads a device object.
            TLORoot root = new TLORoot();
            // The value contains quotes and a backslash. The sent form escapes them as \" and \\,
            // and reading it back undoes the escapes.
            root.Objects = new TLOLayoutCreator().CreateLayoutElementsFromDescription("MyText:s:38:0");
            ((TLOText)root.Objects[0]).Value = "say \"hi\" C:\\";
            NameValuePair sent = new TLODataConverter().FromTLORoot(root, new List<string>() { "Root.Objects.MyText" }).Single();
            Assert.StartsWith("{Value=\"say \\\"hi\\\" C:\\\\\";", sent.Value);

            // Read back by name into the root's existing object list, replacing MyText's value.
            new TLOLayoutCreator().CreateLayoutElementFromValue(root, new NameValuePair() { Name = "MyText", Value = sent.Value });
            Assert.Equal("say \"hi\" C:\\", ((TLOText)root.Objects[0]).Value);

            TLORoot empty = new TLORoot();
            // An Objects block holding only a space, together with an empty Layout, gives an empty
            // list rather than an error.
            new TLOLayoutCreator().CreateLayoutElementsFromValue(empty, "Root={Objects={ }Layout=\"\";}");
            Assert.Empty(empty.Objects);
        }

        private static TLOPropertyComJob PropertyJob(params string[] chunks)
        {
            // Command "Root;" with code page 1252. Each chunk is appended as if it arrived in a
            // separate read.
            TLOPropertyComJob job = new TLOPropertyComJob(Cp1252.GetBytes("Root;"), 1252);
            foreach (string chunk in chunks)
            {
                job.AddToResponse(Cp1252.GetBytes(chunk));
            }
            return job;
        }

        [Fact]
        public void PropertyReply_CompletesOutsideQuotesAndBracesOnly()
        {
            // A ';' or '}' inside quotes does not end the reply, and neither does an escaped quote
            // close the string. An escaped backslash before the closing quote, as in C:\\, leaves
            // the quote closing normally.
            Assert.False(PropertyJob("Root={Value=\"a;}b\"").CheckResponseComplete());
            Assert.False(PropertyJob("Root={Value=\"a\\\";}\";").CheckResponseComplete());
            Assert.True(PropertyJob("Value=\"C:\\\\\";").CheckResponseComplete());

            // A reply split across reads: after the first part one brace is still open. Once the
            // closing brace arrives the reply is complete and the "tail" after it is cut off.
            TLOPropertyComJob split = PropertyJob("Root={A={B=1;}");
            Assert.False(split.CheckResponseComplete());
            split.AddToResponse(Cp1252.GetBytes("}tail"));
            Assert.True(split.CheckResponseComplete());
            Assert.Equal("Root={A={B=1;}}", Cp1252.GetString(split.Response));

            // A scalar reply ends at the first ';' outside quotes. The ';' in "1;2" does not
            // count, and the trailing "next" is dropped.
            TLOPropertyComJob scalar = PropertyJob("Version=\"1;2\";next");
            Assert.True(scalar.CheckResponseComplete());
            Assert.Equal("Version=\"1;2\";", Cp1252.GetString(scalar.Response));
        }

        [Fact]
        public void MultiEotReply_FindsSplitPatternAndTrimsAfterIt()
        {
            // The reply ends at any one of the registered patterns, and DetectedEot reports which
            // one was found.
            MultiEotResponseComJob job = new MultiEotResponseComJob(Cp1252.GetBytes("End\r\n"));
            job.ResponseMultiEot.Add(Cp1252.GetBytes(">>>"));
            job.ResponseMultiEot.Add(Cp1252.GetBytes("<<<"));

            // The <<< pattern arrives split across two reads and is still found; the response is
            // cut right after it.
            job.AddToResponse(Cp1252.GetBytes("End\r\n<"));
            Assert.False(job.CheckResponseComplete());
            job.AddToResponse(Cp1252.GetBytes("<<rest"));
            Assert.True(job.CheckResponseComplete());
            Assert.Equal("End\r\n<<<", Cp1252.GetString(job.Response));
            Assert.Equal("<<<", Cp1252.GetString(job.DetectedEot));

            // ClearResponse resets the job for a second reply. With both patterns present, >>> is
            // reported and the response runs to its end, although <<< comes earlier in the text.
            job.ClearResponse();
            job.AddToResponse(Cp1252.GetBytes("x<<<y>>>"));
            Assert.True(job.CheckResponseComplete());
            Assert.Equal(">>>", Cp1252.GetString(job.DetectedEot));
            Assert.Equal("x<<<y>>>", Cp1252.GetString(job.Response));
        }

        /// <summary>
        /// A channel that confirms every packet at once and answers only when the test says so.
        /// </summary>
        private sealed class LoopChannel : IComChannel
        {
            public List<byte[]> Packets = new List<byte[]>();
            public event EventHandler<EventArgs> RxData;
            public event EventHandler<ComResultEventArgs> Eot;
            /// <summary>
            /// Closing by the remote side is never reported, so the accessors store nothing.
            /// </summary>
            public event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation { add { } remove { } }
            public bool IsConnected { get { return true; } }
            public bool IsBusy { get { return false; } }
            public string Description { get { return "loop"; } }
            public string ConnectError { get { return ""; } }
            public bool Connect() { return true; }
            public void Disconnect() { }
            /// <summary>
            /// Read hands over the pending reply and empties it, so each answer is read only once.
            /// </summary>
            public byte[] Read() { byte[] data = _rx; _rx = new byte[0]; return data; }
            public void ClearReadBuffer() { _rx = new byte[0]; }
            public void TransmitAsync(byte[] buffer, int offset, int count)
            {
                Packets.Add(buffer.Skip(offset).Take(count).ToArray());
                // Eot is raised inside TransmitAsync on the caller's thread. This is why, in the
                // packet test, Start returns only after every packet is sent and Finished has run.
                Eot(this, new ComResultEventArgs(true, ""));
            }
            /// <summary>
            /// Fills the receive buffer and raises RxData on the test thread.
            /// </summary>
            public void Answer(string text) { _rx = Cp1252.GetBytes(text); RxData(this, EventArgs.Empty); }
            private byte[] _rx = new byte[0];
        }

        [Fact]
        public void Dispatcher_SendsJobsInPacketsInOrder()
        {
            LoopChannel channel = new LoopChannel();
            ComJobDispatcher dispatcher = new ComJobDispatcher(channel);
            dispatcher.PacketSize = 1500;
            // Jobs of 3200, 0 and 10 bytes with 1500-byte packets. The first job is cut into 1500,
            // 1500 and 200, the empty job still sends one empty packet, and 3210 bytes are counted
            // in total.
            dispatcher.JobList = new List<ComJob>() { new NoResponseComJob(new byte[3200]), new NoResponseComJob(new byte[0]), new NoResponseComJob(new byte[10]) };
            ComJobDispatcherFinishedArgs finished = null;
            dispatcher.Finished += (s, e) => finished = e;

            dispatcher.Start();

            Assert.Equal(ComJobError.OK, finished.Result);
            Assert.Equal(new[] { 1500, 1500, 200, 0, 10 }, channel.Packets.Select(p => p.Length));
            Assert.Equal(3210, dispatcher.BytesTransmitted);
        }

        [Fact]
        public void Dispatcher_MissingReplyTimesOutAndCompleteReplyGoesOn()
        {
            LoopChannel channel = new LoopChannel();
            ComJobDispatcher dispatcher = new ComJobDispatcher(channel);
            // Both jobs wait 200 ms for a reply ending in >>>.
            MultiEotResponseComJob first = new MultiEotResponseComJob(Cp1252.GetBytes("get a\r\n")) { ResponseToutms = 200 };
            first.ResponseMultiEot.Add(Cp1252.GetBytes(">>>"));
            MultiEotResponseComJob second = new MultiEotResponseComJob(Cp1252.GetBytes("get b\r\n")) { ResponseToutms = 200 };
            second.ResponseMultiEot.Add(Cp1252.GetBytes(">>>"));
            dispatcher.JobList = new List<ComJob>() { first, second };
            ManualResetEvent done = new ManualResetEvent(false);
            ComJob timedOut = null;
            dispatcher.TimedOut += (s, e) => timedOut = e.ComJob;
            dispatcher.Finished += (s, e) => done.Set();

            dispatcher.Start();
            // Only the first job gets an answer. Its >>> completes it and the second command is
            // sent, but no reply follows. After that job's timeout the dispatcher finishes with
            // ToutErr, and TimedOut names the second job.
            channel.Answer("a = 1\r\n>>>");

            Assert.True(done.WaitOne(5000));
            Assert.Equal(ComJobError.ToutErr, dispatcher.Error);
            Assert.Same(second, timedOut);
            Assert.Equal(2, channel.Packets.Count);
        }

        [Fact]
        public void ComPorts_SortByTrailingNumber()
        {
            // Ports sharing a prefix sort by their trailing number: COM with no number first, and
            // COM10 after COM2 rather than before it as plain text order would place it. LPT1
            // comes after the COM ports.
            string[] ports = { "COM10", "COM2", "LPT1", "COM1", "COM" };

            Array.Sort(ports, new ComPortComparer());

            Assert.Equal(new[] { "COM", "COM1", "COM2", "COM10", "LPT1" }, ports);
        }

        [Fact]
        public void ScanReply_AddressAndMaskRules()
        {
            Assert.True(ResponseParserTools.ParseSubnetMask("255.255.255.0"));
            Assert.True(ResponseParserTools.ParseSubnetMask("255.255.240.0"));
            Assert.False(ResponseParserTools.ParseSubnetMask("255.0.255.0"));
            Assert.False(ResponseParserTools.ParseSubnetMask("255.255.255.1"));
            // A MAC needs six colon-separated pairs. Letter case does not matter, and five pairs
            // or dashes fail.
            Assert.True(ResponseParserTools.ParseMacAddr("00:1a:2B:3C:4D:5E"));
            Assert.False(ResponseParserTools.ParseMacAddr("00:1A:2B:3C:4D"));
            Assert.False(ResponseParserTools.ParseMacAddr("00-1A-2B-3C-4D-5E"));
            Assert.True(ResponseParserTools.ParseIPAddr("192.0.2.7"));
            Assert.False(ResponseParserTools.ParseIPAddr("192.0.2.x"));
            Assert.True(ResponseParserTools.IsHexVal("0x3F"));
            Assert.False(ResponseParserTools.IsHexVal("0x"));
            // Keys and values are trimmed, so " b = b " gives key b with value b. A trailing
            // separator, or a second '=' in one entry, makes the whole parse return null.
            Assert.Equal("b", ResponseParserTools.GetResponseValues("A=a, b = b ", "=", ",")["b"]);
            Assert.Null(ResponseParserTools.GetResponseValues("a=1,", "=", ","));
            Assert.Null(ResponseParserTools.GetResponseValues("a=1=2", "=", ","));
        }

        [Fact]
        public void ScanReply_ForeignOrIncompleteRepliesAreRefused()
        {
            TLOScanResponseParser parser = new TLOScanResponseParser();

            // An info value other than SCAN_TOKEN is refused, and the error names that value. A
            // reply with the right token but lacking keys is refused, and the error names
            // devicename as missing.
            Assert.False(parser.Parse(Encoding.ASCII.GetBytes("info=OtherDevice,version=1")));
            Assert.Contains("Invalid response type OtherDevice", parser.Error);
            Assert.False(parser.Parse(Encoding.ASCII.GetBytes("info=" + TLOScanTokens.SCAN_TOKEN + ",version=1\0")));
            Assert.Contains("Missing key: devicename", parser.Error);

            TLOConfigResponseParser config = new TLOConfigResponseParser();
            // success must be a boolean; "maybe" is refused and named in the error.
            Assert.False(config.Parse(Encoding.ASCII.GetBytes("cmd=config,mac=00:1A:2B:3C:4D:5E,success=maybe<<EOT")));
            Assert.Contains("maybe Invalid value for key success", config.Error);
        }

        [Fact]
        public void ScanReply_InterfaceFollowsTheSenderAddress()
        {
            // Each interface gets its own address, so the sender address alone decides the
            // interface.
            TLOScanResponseEventArgs reply = new TLOScanResponseEventArgs()
            {
                IpAddrEth = "192.0.2.10", IpAddrWlan = "192.0.2.11", IpAddrWlanAP = "192.0.2.12", IpAddrService = "192.0.2.13",
                MacAddrEth = "eth", MacAddrWlan = "wlan", WlanAvailable = true,
            };

            // A reply from the WLAN address means WLAN. The WLAN AP address takes the WLAN MAC,
            // and the service address means ETH_SERVICE with the Ethernet MAC.
            reply.RemoteIpAddr = "192.0.2.11";
            Assert.Equal(TLOScanResponseEventArgs.NetInterface.WLAN, reply.GetNetInterface());
            reply.RemoteIpAddr = "192.0.2.12";
            Assert.Equal("wlan", reply.MacAddr);
            reply.RemoteIpAddr = "192.0.2.13";
            Assert.Equal(TLOScanResponseEventArgs.NetInterface.ETH_SERVICE, reply.GetNetInterface());
            Assert.Equal("eth", reply.MacAddr);
            // Once WLAN is marked unavailable, a reply from the WLAN address is no longer taken as
            // WLAN; ETH_SERVICE is expected instead.
            reply.WlanAvailable = false;
            reply.RemoteIpAddr = "192.0.2.11";
            Assert.Equal(TLOScanResponseEventArgs.NetInterface.ETH_SERVICE, reply.GetNetInterface());
        }
    }
}
