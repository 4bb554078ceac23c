/*
 * Runs the device-settings read and the text send against a loopback TcpPeer through
 * ProtocolRunner, then checks both the command texts the peer received and what the replies
 * became. ReadSettingsProtocol builds the two-name read request that both read tests share, and
 * PropertyEnd tells the peer when a received command is whole. The reply test passes each filled
 * pair through TLODataConverter and TLOLayoutCreator to rebuild the object list. The failure test
 * expects the refused first command to be recorded and dropped from the property list. The send
 * test checks the exact text written for four names.
 */
using System.Collections.Generic;
using System.Linq;
using TLOEditor.Communication;
using TLOEditor.Components.TLOData;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// Read device settings (job 7) and send text (jobs 8, 9) with TLOPropertiesProtocol over TCP.
    /// </summary>
    public class DeviceSettingsTests
    {
        /// <summary>
        /// Answer to "Root;": a nested brace reply whose Layout entry MyText:s:38:0 supplies the
        /// width 38 the reply test asserts, while the Objects block supplies the values. Its
        /// Version "123" is later overridden by the separate version reply, and Time and Date are
        /// empty quoted strings.
        /// </summary>
        private const string RootReply = "Root={Objects={MyText={Value=\"HELLO WORLD\";Align=r;Divider=7;Colors={Fg=0x3F;Bg=0xAB;}PFlag=True;}MyText2={Value=\"HELLO UNIVERSE\";Align=l;Divider=0;Colors={Fg=0x00;Bg=0x00;}PFlag=False;}}Layout=\"MyText:s:38:0|MyText2:s:27:1\";Display={Luminosity={Manual=1;Smart=True;Smin=6;Smax=5;Bmin=4;Bmax=3;Epsilon=2;}Test=False;Enable=False;}Pages={P000={Duration=1;}P001={Duration=2;}P002={Duration=3;}}More=True;LdDefs=True;Run=True;Time=\"\";Date=\"\";Version=\"123\";}";

        /// <summary>
        /// A reply of the Failure form carrying two messages. The failure test expects both message
        /// texts in the single error recorded for "Root;".
        /// </summary>
        private const string FailureReply = "Failure={Message00=\" Invalid property name \\\"hallo\\\" [RW] \";Message01=\" Wert für Zeile ungültig \";Error={Input=\"hallo\";}Char='=';}";

        /// <summary>
        /// Complete once a property command or reply ends outside braces.
        /// </summary>
        private static bool PropertyEnd(string text)
        {
            // The text must end in ';' or '}' with equal counts of '{' and '}'. For "Root;" the
            // counts are 0 and 0, so it is complete. A braced value such as
            // "Root.Objects.MyText={...}Root.Objects.MyText;" is complete only once every opened
            // brace is closed.
            return (text.EndsWith(";") || text.EndsWith("}")) && text.Count(c => c == '{') == text.Count(c => c == '}');
        }

        private static TLOPropertiesProtocol ReadSettingsProtocol()
        {
            // As ComCmdHandler.GetReadSettingsComProtocol builds it.
            TLOPropertiesProtocol protocol = new TLOPropertiesProtocol();
            // In read mode the peer receives each name as a command ending in ';', here "Root;"
            // then "?Root.Version;". The reply test afterwards reads the answers from these pairs'
            // Value.
            protocol.TransferMode = TransferMode.Read;
            protocol.TLOProperties = new List<NameValuePair>()
            {
                new NameValuePair() { Name = "Root" },
                new NameValuePair() { Name = "?Root.Version" },
            };
            return protocol;
        }

        [Fact]
        public void ReadDeviceSettings_BuildsRootLayoutAndVersion()
        {
            TLOPropertiesProtocol protocol = ReadSettingsProtocol();
            // The answer depends on the whole command text: "Root;" gets RootReply, and anything
            // else, here "?Root.Version;", gets the version reply.
            using (TcpPeer peer = new TcpPeer(PropertyEnd, cmd => cmd == "Root;" ? RootReply : "Version=\"V1.02\";"))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.True(result.Result, result.Error);
                // Commands go out in list order, each followed by its ';'.
                Assert.Equal(new[] { "Root;", "?Root.Version;" }, peer.Commands);
            }

            // Applied as ComCmdHandler.HandleTLOPropertiesReaded applies the reply.
            TLORoot tloRoot = new TLORoot();
            TLODataConverter converter = new TLODataConverter();
            // Each filled pair is converted in turn. A pair whose conversion returns a different
            // root object replaces the current root and has its Objects rebuilt. The final Version
            // check shows that the later version pair overrides the "123" carried in the root
            // reply.
            foreach (NameValuePair nameValue in protocol.TLOProperties)
            {
                TLORoot deserialized = converter.ToTLORoot(tloRoot, nameValue);
                if (deserialized != tloRoot)
                {
                    tloRoot = deserialized;
                    TLOLayoutCreator layout = new TLOLayoutCreator();
                    // The Layout description decides which objects exist, and the reply values are
                    // applied to them afterwards. The assertions on MyText's Value, Align and
                    // Divider check that the values reached the object the Layout created.
                    tloRoot.Objects = layout.CreateLayoutElementsFromDescription(tloRoot.Layout);
                    layout.CreateLayoutElementsFromValue(tloRoot, nameValue.Value);
                }
            }

            TLOText first = tloRoot.Objects.OfType<TLOText>().First();
            Assert.Equal("MyText", first.Name);
            Assert.Equal("HELLO WORLD", first.Value);
            Assert.Equal("r", first.Align);
            Assert.Equal(7, first.Divider);
            // Width comes from the Layout entry, not from the Objects block, which holds no width.
            Assert.Equal(38, first.Width);
            Assert.Equal(2, tloRoot.Objects.Count);
            Assert.Equal("V1.02", tloRoot.Version);
            // An empty quoted Time in the reply reads as an empty string, not null.
            Assert.Equal("", tloRoot.Time);
        }

        [Fact]
        public void ReadDeviceSettings_FailureReplyIsRefused()
        {
            TLOPropertiesProtocol protocol = ReadSettingsProtocol();
            using (TcpPeer peer = new TcpPeer(PropertyEnd, cmd => cmd == "Root;" ? FailureReply : "Version=\"V1.02\";"))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.False(result.Result);
            }

            // TxAckErr marks a refused reply. The single error names the refused command, ';'
            // included, and joins both message texts of the Failure reply.
            Assert.Equal(TransferResult.TxAckErr, protocol.Result);
            ComJobCmdError error = Assert.Single(protocol.ErrList);
            Assert.Equal("Root;", error.Cmd);
            Assert.Contains("Invalid property name", error.ErrMsg);
            Assert.Contains("Wert für Zeile ungültig", error.ErrMsg);
            // The refused Root pair is removed from TLOProperties, while the version pair, which
            // got a normal reply, stays.
            Assert.Equal("?Root.Version", Assert.Single(protocol.TLOProperties).Name);
        }

        [Fact]
        public void SendText_WritesTimeDateTextObjectAndLoadDefaults()
        {
            TLORoot tloRoot = new TLORoot();
            // One text object of width 38 named MyText, so the Objects name built below refers to
            // it.
            tloRoot.Objects = new TLOLayoutCreator().CreateLayoutElementsFromDescription("MyText:s:38:0");
            TLOText text = (TLOText)tloRoot.Objects[0];
            text.Value = "HELLO";
            text.Colors.Fg = 0x85;
            tloRoot.Date = "2024-03-05";
            tloRoot.Time = "14:07:09";

            // Names and values as ComCmdHandler.GetWriteTextComProtocol builds them.
            TLODataNameCreator nameCreator = new TLODataNameCreator();
            // The expected commands show these keys turning into Root.Time, Root.Date,
            // Root.Objects.MyText and Root.LdDefs.
            List<string> names = new List<string>()
            {
                nameCreator.CreateTLOName("Time"),
                nameCreator.CreateTLOName("Date"),
                nameCreator.CreateTLOName("Objects") + "." + text.Name,
                nameCreator.CreateTLOName("LoadDefaults"),
            };
            TLOPropertiesProtocol protocol = new TLOPropertiesProtocol();
            protocol.TransferMode = TransferMode.Write;
            protocol.TLOProperties = new TLODataConverter().FromTLORoot(tloRoot, names);

            // The peer echoes each command as its answer, and the write is expected to succeed
            // with that reply.
            using (TcpPeer peer = new TcpPeer(PropertyEnd, cmd => cmd))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.True(result.Result, result.Error);
                // Each write is the assignment followed by a read-back of the same name, e.g.
                // "Root.Time=\"14:07:09\";Root.Time;". Text fields not set keep their defaults:
                // Align l, Divider 0, Bg 0x00 and PFlag False. LdDefs goes out as False because it
                // was never set.
                Assert.Equal(new[]
                {
                    "Root.Time=\"14:07:09\";Root.Time;",
                    "Root.Date=\"2024-03-05\";Root.Date;",
                    "Root.Objects.MyText={Value=\"HELLO\";Align=l;Divider=0;Colors={Fg=0x85;Bg=0x00;}PFlag=False;}Root.Objects.MyText;",
                    "Root.LdDefs=False;Root.LdDefs;",
                }, peer.Commands);
            }
            Assert.Empty(protocol.ErrList);
        }
    }
}
