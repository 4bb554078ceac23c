using System.Configuration;
using System.IO.Ports;

namespace TLOEditor.Components.Storage
{
    /// <summary>
    /// Per-user connection settings; the default strings must parse into the property types, for
    /// example "TcpIp" into CommunicationMode and "115200" into int.
    /// </summary>
    public class CommunicationSettings : ApplicationSettingsBase
    {
        [UserScopedSetting(), DefaultSettingValue("TcpIp")]
        public CommunicationMode CommunicationMode
        {
            get
            {
                return (CommunicationMode)this["CommunicationMode"];
            }
            set
            {
                // The casts only restate the property types; the settings base stores the values
                // as objects.
                this["CommunicationMode"] = (CommunicationMode)value;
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
                this["ComPort"] = (string)value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("115200")]
        public int Baudrate
        {
            get
            {
                return (int)this["Baudrate"];
            }
            set
            {
                this["Baudrate"] = (int)value;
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
                this["Handshake"] = (Handshake)value;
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
                this["DataBits"] = (int)value;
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
                this["StopBits"] = (StopBits)value;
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
                this["Parity"] = (Parity)value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("127.0.0.1")]
        public string IpAdr
        {
            get
            {
                return (string)this["IpAdr"];
            }
            set
            {
                this["IpAdr"] = (string)value;
            }
        }

        /// <summary>
        /// The three ports are separate channels on the same IpAdr: two data ports and one command
        /// port.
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
                this["TcpPortData1"] = (int)value;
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
                this["TcpPortData2"] = (int)value;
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
                this["TcpPortCmd"] = (int)value;
            }
        }
    }
}
