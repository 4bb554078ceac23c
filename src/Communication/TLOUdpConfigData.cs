/*
 * Builds the text of a config command that sets a device's network settings, in the same
 * comma-separated key=value form the scan replies use. Serialize always writes the MAC and the
 * command first. The WLAN block, the Ethernet block or both follow, as chosen by Interface, and
 * host name and alias come last when present.
 */
using System.Text;

namespace TLOEditor.Communication
{
    /// <summary>
    /// </summary>
    public class TLOUdpConfigData : NetConfigData
    {
        #region Constructor

        /// <summary>
        /// </summary>
        public TLOUdpConfigData()
        {
            // Command is fixed when the object is built and is read-only from outside.
            Command = "config";
        }

        #endregion

        #region Properties

        /// <summary>
        /// </summary>
        public string Command { get; private set; }

        #endregion

        #region Serialization

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append("mac=").Append(MacAddr).Append(",");
            sb.Append("cmd=").Append(Command).Append(",");

            var bConfigWlan = false;
            // Example with Interface ALL: mac=M,cmd=config, then the WLAN block, a comma, then the
            // Ethernet block; WLAN always comes before Ethernet.
            if (Interface == ConfigInterface.WLAN || Interface == ConfigInterface.ALL)
            {
                bConfigWlan = true;
                sb.Append(SerializeWlanConfig());
            }

            if (Interface == ConfigInterface.ETH || Interface == ConfigInterface.ALL)
            {
                // The comma between blocks is only needed after a WLAN block, because each block
                // ends without a trailing comma.
                if (bConfigWlan)
                    sb.Append(",");
                sb.Append(SerializeEthConfig());
            }

            var netNames = SerializeNetNames();
            if (netNames != "")
            {
                sb.Append(",").Append(netNames);
            }

            return sb.ToString();
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// </summary>
        private string SerializeWlanConfig()
        {
            var sb = new StringBuilder();

            // A null setting appends nothing, which gives an empty value such as wlan.dns2= rather
            // than a missing key.
            sb.Append("wlan.mode").Append("=").Append(WlanMode.ToString()).Append(",");
            sb.Append("wlan.dns1").Append("=").Append(WlanDns1).Append(",");
            sb.Append("wlan.dns2").Append("=").Append(WlanDns2).Append(",");
            sb.Append("wlan.gateway").Append("=").Append(WlanGateway).Append(",");
            sb.Append("wlan.netmask").Append("=").Append(WlanNetmask).Append(",");
            sb.Append("wlan.ip").Append("=").Append(WlanIP).Append(",");
            sb.Append("wlan.passphrase").Append("=").Append(WlanPassphrase).Append(",");
            sb.Append("wlan.ssid").Append("=").Append(WlanSSID);

            return sb.ToString();
        }

        /// <summary>
        /// </summary>
        private string SerializeEthConfig()
        {
            var sb = new StringBuilder();

            sb.Append("eth.mode").Append("=").Append(EthMode.ToString()).Append(",");
            sb.Append("eth.dns1").Append("=").Append(EthDns1).Append(",");
            sb.Append("eth.dns2").Append("=").Append(EthDns2).Append(",");
            sb.Append("eth.gateway").Append("=").Append(EthGateway).Append(",");
            sb.Append("eth.netmask").Append("=").Append(EthNetmask).Append(",");
            sb.Append("eth.ip").Append("=").Append(EthIP);

            return sb.ToString();
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        private string SerializeNetNames()
        {
            var sb = new StringBuilder();

            if (HostName != null)
            {
                // The host name goes out under the key hostname, while scan replies report it as
                // devicename.
                sb.Append("hostname").Append("=").Append(HostName);
            }

            // Alias is written only together with a host name, so an alias alone is dropped; with
            // neither, the result is empty and Serialize adds no trailing comma.
            if (HostName != null && Alias != null)
            {
                sb.Append(",").Append(TLOScanTokens.ALIAS).Append("=").Append(Alias);
            }

            return sb.ToString();
        }

        #endregion
    }
}
