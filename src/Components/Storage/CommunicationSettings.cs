/*
 * Keeps per-user connection choices across runs through the .NET application settings system.
 * These cover the connection mode, the serial port parameters, and the TCP address with three port
 * numbers. Each property reads and writes the setting under its own name and casts it to the
 * declared type. The DefaultSettingValue text is converted whenever no user value exists, and
 * values persist only when the inherited Save is called.
 */
using System.Configuration;
using System.IO.Ports;

namespace TLOEditor.Components.Storage
{
    public class CommunicationSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Defaults to TcpIp; CmdComChannelFactory handles only ComPort and TcpIp and throws for
        /// any other mode.
        /// </summary>
        [UserScopedSetting(), DefaultSettingValue("TcpIp")]
        public CommunicationMode CommunicationMode
        {
            get
            {
                // The indexer key must match the property name, because ApplicationSettingsBase
                // looks settings up by property name and throws at run time for an unknown key.
                return (CommunicationMode)this["CommunicationMode"];
            }
            set
            {
                this["CommunicationMode"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("COM1")]
        public string ComPort
        {
            get
            {
                return (string)this["ComPort"];
            }
            set
            {
                this["ComPort"] = value;
            }
        }

        /// <summary>
        /// Serial defaults give 115200 baud, 8 data bits, one stop bit, no parity and no handshake.
        /// </summary>
        [UserScopedSetting(), DefaultSettingValue("115200")]
        public int Baudrate
        {
            get
            {
                return (int)this["Baudrate"];
            }
            set
            {
                this["Baudrate"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("None")]
        public Handshake Handshake
        {
            get
            {
                return (Handshake)this["Handshake"];
            }
            set
            {
                this["Handshake"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("8")]
        public int DataBits
        {
            get
            {
                return (int)this["DataBits"];
            }
            set
            {
                this["DataBits"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("One")]
        public StopBits StopBits
        {
            get
            {
                return (StopBits)this["StopBits"];
            }
            set
            {
                this["StopBits"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("None")]
        public Parity Parity
        {
            get
            {
                return (Parity)this["Parity"];
            }
            set
            {
                this["Parity"] = value;
            }
        }

        /// <summary>
        /// Defaults to the local machine, so TCP mode connects locally until the address is
        /// changed.
        /// </summary>
        [UserScopedSetting(), DefaultSettingValue("127.0.0.1")]
        public string IpAdr
        {
            get
            {
                return (string)this["IpAdr"];
            }
            set
            {
                this["IpAdr"] = value;
            }
        }

        /// <summary>
        /// Data ports default to 8000 and 8100; CmdComChannelFactory uses only TcpPortCmd, which
        /// defaults to 9000.
        /// </summary>
        [UserScopedSetting(), DefaultSettingValue("8000")]
        public int TcpPortData1
        {
            get
            {
                return (int)this["TcpPortData1"];
            }
            set
            {
                this["TcpPortData1"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("8100")]
        public int TcpPortData2
        {
            get
            {
                return (int)this["TcpPortData2"];
            }
            set
            {
                this["TcpPortData2"] = value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("9000")]
        public int TcpPortCmd
        {
            get
            {
                return (int)this["TcpPortCmd"];
            }
            set
            {
                this["TcpPortCmd"] = value;
            }
        }
    }
}
