/*
 * Checks the monitor-mode parameter write over TCP and the conversion of parameter objects to and
 * from dotted name/value pairs. InfoTextProtocol builds the one-command write that both monitor
 * tests run. Monitor plays the display: it echoes and prompts for the mode switch, answers set
 * commands as each test decides, and closes End with its reply token. The serializer tests read
 * device names into a TLOUser, round-trip a user without a namespace prefix, and expect a refusal
 * when a value does not fit its property's type.
 */
using System.Collections.Generic;
using System.Linq;
using TLOEditor.Communication;
using TLOEditor.Components.TLOParameter;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// Serial display parameters in monitor mode (job 11) and parameter objects as name/value
    /// pairs (job 15).
    /// </summary>
    public class ParameterTests
    {
        /// <summary>
        /// Banner the display puts after a refused set command. The error test expects the message
        /// after the following &lt;&lt;&lt; to become the error text.
        /// </summary>
        private const string ErrorBanner = "<<<--= ERROR =--\r\n";

        private static TLOParameterProtocol InfoTextProtocol()
        {
            // As TloParamSettingsVM.StartParamSettings builds it for the alias "Platform 3".
            TLOParameterProtocol protocol = new TLOParameterProtocol();
            protocol.TransferMode = TransferMode.Write;
            // The value already carries its quotes, and the expected set command sends it exactly
            // as given.
            protocol.TLOCommands = new List<NameValuePair>()
            {
                new NameValuePair() { Name = "Cfg.Usr.InfoText", Value = "\"Platform 3\"" },
            };
            return protocol;
        }

        /// <summary>
        /// A display in monitor mode: echo and prompt, the given answer for set commands, and the
        /// reply token for End.
        /// </summary>
        private static string Monitor(string cmd, string setAnswer)
        {
            // End is echoed and followed by <<<, the token that closes the session.
            if (cmd == "End\r\n")
            {
                return cmd + "<<<";
            }
            if (cmd.StartsWith("set "))
            {
                return setAnswer;
            }
            // Any other command, here the +++MONITOR+++ entry, is echoed with MONITOR and the >>>
            // prompt.
            return cmd + "MONITOR\r\n>>>";
        }

        [Fact]
        public void SerialParameters_WritesInfoTextInMonitorMode()
        {
            TLOParameterProtocol protocol = InfoTextProtocol();
            // Set commands are echoed and followed by the >>> prompt, which the protocol treats as
            // accepted.
            using (TcpPeer peer = new TcpPeer(TcpPeer.Line, cmd => Monitor(cmd, cmd + ">>>")))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.True(result.Result, result.Error);
                // The session is: enter monitor mode, then one set command with name and value,
                // then End, each ended by CR LF.
                Assert.Equal(new[] { "+++MONITOR+++\r\n", "set Cfg.Usr.InfoText \"Platform 3\"\r\n", "End\r\n" }, peer.Commands);
            }
            Assert.Empty(protocol.ErrList);
        }

        [Fact]
        public void SerialParameters_ErrorBannerGivesTxAckErr()
        {
            TLOParameterProtocol protocol = InfoTextProtocol();
            // The refused set reply is the echo, then the error banner, then the message between
            // <<< and CR LF, then the prompt.
            string setAnswer = "set Cfg.Usr.InfoText \"Platform 3\"\r\n" + ErrorBanner + "<<<Unknown parameter\r\n>>>";
            using (TcpPeer peer = new TcpPeer(TcpPeer.Line, cmd => Monitor(cmd, setAnswer)))
            {
                ComResultEventArgs result = ProtocolRunner.Run(protocol, peer);

                Assert.False(result.Result);
            }
            Assert.Equal(TransferResult.TxAckErr, protocol.Result);
            ComJobCmdError error = Assert.Single(protocol.ErrList);
            // The recorded command drops its trailing CR LF. The message is the text between <<<
            // and the CR LF after it.
            Assert.Equal("set Cfg.Usr.InfoText \"Platform 3\"", error.Cmd);
            Assert.Equal("Unknown parameter", error.ErrMsg);
        }

        [Fact]
        public void ParameterObjects_DeviceNamesFillTheUserObject()
        {
            // The pairs ComCmdHandler.TestTLOParamDeserialize gives, in the device's names.
            List<NameValuePair> pairs = new List<NameValuePair>()
            {
                new NameValuePair() { Name = "Cfg.Usr.Defs.String.Value", Value = "\"START\"" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.String.PFlag", Value = "true " },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Value", Value = "77" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Digits", Value = "11 " },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Length", Value = " 12" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Sign", Value = " true" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Text.Inv", Value = "\"<invalid>\"" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Number.Text.Gen", Value = "\"<generic>\"" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Force.Copy", Value = "true" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Force.Updt", Value = "true" },
                new NameValuePair() { Name = "Cfg.Usr.Defs.Align", Value = "c" },
                new NameValuePair() { Name = "Cfg.Usr.StdObj.Color", Value = "0x3F" },
                new NameValuePair() { Name = "Cfg.Usr.StdObj.Width", Value = "40" },
                new NameValuePair() { Name = "Cfg.Usr.InfoText", Value = "Hallo" },
                new NameValuePair() { Name = "Cfg.Sys.LoadDefaults", Value = "true" },
            };

            // With the Cfg namespace and no target object, Deserialize returns a new TLOUser
            // filled from the Cfg.Usr names.
            TLOUser user = (TLOUser)new TLOParameterSerializer().Deserialize(pairs, "Cfg", null);

            // String values keep their quotes. Numbers and flags are read despite leading or
            // trailing spaces: "11 " gives 11, " 12" gives 12, and " true" gives true.
            Assert.Equal("\"START\"", user.Defaults.String.Value);
            Assert.True(user.Defaults.String.PFlag);
            Assert.Equal("77", user.Defaults.Number.Value);
            Assert.Equal(11, user.Defaults.Number.Digits);
            Assert.Equal(12, user.Defaults.Number.Length);
            Assert.True(user.Defaults.Number.Sign);
            // Device short names map to longer members: Defs to Defaults, Text.Inv to Invalid,
            // Text.Gen to Generic, and StdObj to StandardObject.
            Assert.Equal("\"<invalid>\"", user.Defaults.Number.Text.Invalid);
            Assert.Equal("\"<generic>\"", user.Defaults.Number.Text.Generic);
            Assert.True(user.Defaults.Force.Copy && user.Defaults.Force.Updt);
            Assert.Equal("c", user.Defaults.Align);
            // The hex text 0x3F is read as the int 63.
            Assert.Equal(0x3F, user.StandardObject.Color);
            Assert.Equal(40, user.StandardObject.Width);
            Assert.Equal("Hallo", user.InfoText);
        }

        [Fact]
        public void ParameterObjects_UserRoundTrip()
        {
            TLOUser user = new TLOUser();
            user.StandardObject.Color = 0x3F;
            user.StandardObject.Name = "Mainline";
            user.Defaults.Align = "z";
            user.Defaults.Number.Digits = 3;
            user.Defaults.String.PFlag = true;
            user.PageDuration = 13;
            user.InfoText = null;
            TLOParameterSerializer serializer = new TLOParameterSerializer();

            // Without a namespace, which Serialize allows.
            List<NameValuePair> pairs = serializer.Serialize(user, "");

            // Color is written in hex as 0x3F, Digits in decimal as 3, and the bool as True.
            Assert.Equal("0x3F", pairs.Single(p => p.Name == "Usr.StdObj.Color").Value);
            Assert.Equal("True", pairs.Single(p => p.Name == "Usr.Defs.String.PFlag").Value);
            Assert.Equal("3", pairs.Single(p => p.Name == "Usr.Defs.Number.Digits").Value);
            // Reading back with the same empty namespace restores every value set above, including
            // Name and PageDuration.
            TLOUser copy = (TLOUser)serializer.Deserialize(pairs, "", null);
            Assert.Equal(0x3F, copy.StandardObject.Color);
            Assert.Equal("Mainline", copy.StandardObject.Name);
            Assert.Equal("z", copy.Defaults.Align);
            Assert.Equal(3, copy.Defaults.Number.Digits);
            Assert.True(copy.Defaults.String.PFlag);
            Assert.Equal(13, copy.PageDuration);
            // A null InfoText comes back null, not as an empty string.
            Assert.Null(copy.InfoText);
        }

        [Fact]
        public void ParameterObjects_WrongValueTypeIsRefused()
        {
            List<NameValuePair> pairs = new List<NameValuePair>()
            {
                new NameValuePair() { Name = "Cfg.Usr.PageDuration", Value = "long" },
            };

            // A non-numeric value for the int PageDuration throws InvalidOperationException rather
            // than being skipped, even when an existing TLOUser is passed as the target.
            Assert.Throws<System.InvalidOperationException>(() => new TLOParameterSerializer().Deserialize(pairs, "Cfg", new TLOUser()));
        }
    }
}
