/*
 * Names the keys and delimiters of the scan protocol: a reply is a comma-separated list of
 * key=value items, and the request is the scan token itself. Every key name is lower case,
 * matching the lower-cased keys from ResponseParserTools.GetResponseValues; a key with capitals
 * here would never be found.
 */
using System.Collections.Generic;
using System.Text;

namespace TLOEditor.Communication
{
    internal class TLOScanTokens
    {
        public const string KEY_VAL_TOKEN = "=";
        public const string DELIMITER = ",";

        public const string SCAN_TYPE_INFO = "info";
        public const string IP_ADDR_ETH = "ip_eth";
        public const string SUBNET_MASK_ETH = "netmask_eth";
        public const string MAC_ADDR_ETH = "mac_eth";
        public const string DHCP_ETH = "mode_eth";
        public const string GATEWAY_ETH = "gw_eth";
        public const string DNS1_ETH = "dns1_eth";
        public const string DNS2_ETH = "dns2_eth";

        public const string IP_ADDR_WLAN = "ip_wlan";
        public const string SUBNET_MASK_WLAN = "netmask_wlan";
        public const string MAC_ADDR_WLAN = "mac_wlan";
        public const string DHCP_WLAN = "mode_wlan";
        public const string GATEWAY_WLAN = "gw_wlan";
        public const string DNS1_WLAN = "dns1_wlan";
        public const string DNS2_WLAN = "dns2_wlan";
        public const string SSID_WLAN = "ssid_wlan";

        public const string IP_ADDR_SERVICE = "ip_service";
        public const string SUBNET_MASK_SERVICE = "netmask_service";

        public const string IP_ADDR_WLAN_AP = "ip_ap";
        public const string SUBNET_MASK_WLAN_AP = "netmask_ap";

        public const string VERSION = "version";
        public const string HOST_NAME = "devicename";
        public const string ALIAS = "alias";

        public const string WLAN_AVAILABLE = "wlan_available";

        /// <summary>
        /// This token is sent as the scan request, and each reply must carry it back unchanged as
        /// its info value.
        /// </summary>
        public const string SCAN_TOKEN = "Pelmeto_TLOne_DeviceSearch";

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static byte[] ScanRequestBytes()
        {
            // The request is only the token's ASCII bytes, with no terminator or delimiter; the
            // list is just an intermediate copy before the array.
            var ret = new List<byte>(Encoding.ASCII.GetBytes(SCAN_TOKEN));
            return ret.ToArray();
        }
    }
}
