/*
 * Turns the raw bytes of one UDP scan reply into a TLOScanResponseEventArgs. Parse converts the
 * bytes to text, cuts it at the <<EOT marker and splits it into lower-cased key/value pairs with
 * ResponseParserTools. It then reads a fixed set of keys named in TLOScanTokens, checking IPs,
 * masks, MACs and modes as it goes. A missing key or a wrong info value stops parsing at once,
 * while bad values are collected so one call reports all of them in Error. RemoteIpAddr must be
 * set before each Parse so the result can tell which interface answered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using TLOEditor.Communication.Scanner;


namespace TLOEditor.Communication
{
    /// <summary>
    /// </summary>
    internal class TLOScanResponseParser : IUdpResponseParser
    {
        #region Member

        /// <summary>
        /// </summary>
        private TLOScanResponseEventArgs _scanResponse;

        #endregion

        #region Constructor

        /// <summary>
        /// </summary>
        public TLOScanResponseParser()
        {
            // Response is never null, even before the first Parse; the empty Eth and WLAN
            // addresses keep a null RemoteIpAddr from matching them in GetNetInterface.
            _scanResponse = new TLOScanResponseEventArgs {IpAddrEth = "", IpAddrWlan = ""};
        }

        #endregion

        #region IUDPResponseParser Members

        /// <summary>
        /// </summary>
        public UdpResponseEventArgs Response
        {
            // Returns the object built by the latest Parse, only partly filled when that call
            // failed; each Parse replaces it, so a reference kept from an earlier call is not
            // changed.
            get { return _scanResponse; }
        }

        /// <summary>
        /// </summary>
        public string RemoteIpAddr { get; set; }

        /// <summary>
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool Parse(byte[] response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // State from the previous call is discarded first, so a failed call never leaves old
            // values mixed with new ones.
            _scanResponse = new TLOScanResponseEventArgs { IpAddrEth = "", IpAddrWlan = "" };
            Error = "";

            var message = ResponseParserTools.ResponseToString(response);

            // Everything from <<EOT on is ignored, so trailing bytes after the marker cannot break
            // the key/value split.
            int indexPos = message.IndexOf("<<EOT");
            if (indexPos >= 0)
            {
                message = message.Substring(0, indexPos);
            }

            // The error text is started up front with the raw message, and each problem found
            // later appends a line; Error is set from it only when the call fails.
            var sb = new StringBuilder();
            sb.AppendLine("Error Parsing ScanResponse");
            sb.AppendLine(message);

            _scanResponse.RemoteIpAddr = RemoteIpAddr;

            // Null means at least one item was not a single key=value pair, for example a value
            // holding a second = or an empty item from a trailing comma.
            var responseKeyValues = ResponseParserTools.GetResponseValues(message, TLOScanTokens.KEY_VAL_TOKEN, TLOScanTokens.DELIMITER);
            if (responseKeyValues == null)
            {
                sb.AppendLine("Cant detect key value pairs");
                Error = sb.ToString();
                return false;
            }

            // key is set before every lookup so the KeyNotFoundException handler can name the key
            // that was missing.
            var key = "";

            var bRet = true;
            try
            {
                key = TLOScanTokens.SCAN_TYPE_INFO;
                var val = responseKeyValues[key];
                // The info value must equal the scan token exactly, case included, so a reply to
                // any other request is rejected before any further key is read.
                if (val != TLOScanTokens.SCAN_TOKEN)
                {
                    sb.AppendLine("Invalid response type " + val);
                    sb.AppendLine("Expected response type " + TLOScanTokens.SCAN_TOKEN);
                    Error = sb.ToString();
                    return false;
                }
                _scanResponse.Info = val;

                key = TLOScanTokens.VERSION;
                val = responseKeyValues[key];
                _scanResponse.Version = val;

                key = TLOScanTokens.HOST_NAME;
                _scanResponse.HostName = responseKeyValues[key];

                key = TLOScanTokens.ALIAS;
                _scanResponse.Alias = responseKeyValues[key];

                key = TLOScanTokens.MAC_ADDR_ETH;
                val = responseKeyValues[key];
                // A failed check clears bRet and adds a line, but parsing goes on and the raw
                // value is still stored, so Response can hold unchecked text after a false return.
                if (!ResponseParserTools.ParseMacAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.MacAddrEth = val;

                key = TLOScanTokens.IP_ADDR_ETH;
                val = responseKeyValues[key];
                // An empty value fails here too, since IPAddress.Parse rejects an empty string, so
                // every gateway and DNS key needs a parsable address for Parse to return true.
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.IpAddrEth = val;

                key = TLOScanTokens.SUBNET_MASK_ETH;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseSubnetMask(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.SubnetMaskEth = val;

                key = TLOScanTokens.GATEWAY_ETH;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.GatewayEth = val;

                key = TLOScanTokens.DNS1_ETH;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.Dns1Eth = val;

                key = TLOScanTokens.DNS2_ETH;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.Dns2Eth = val;

                key = TLOScanTokens.DHCP_ETH;
                val = responseKeyValues[key];
                try
                {
                    // Mode names match the IP_MODE members regardless of case; on failure ModeEth
                    // keeps its default instead of taking the bad text.
                    var netMode = (NetConfigData.IP_MODE)Enum.Parse(typeof(NetConfigData.IP_MODE), val, true);
                    _scanResponse.ModeEth = netMode;
                }
                catch (Exception)
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }

                key = TLOScanTokens.MAC_ADDR_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseMacAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.MacAddrWlan = val;

                key = TLOScanTokens.IP_ADDR_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.IpAddrWlan = val;

                key = TLOScanTokens.SUBNET_MASK_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseSubnetMask(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.SubnetMaskWlan = val;

                key = TLOScanTokens.GATEWAY_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.GatewayWlan = val;

                key = TLOScanTokens.DNS1_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.Dns1Wlan = val;

                key = TLOScanTokens.DNS2_WLAN;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.Dns2Wlan = val;

                key = TLOScanTokens.DHCP_WLAN;
                val = responseKeyValues[key];
                try
                {
                    var netMode = (NetConfigData.IP_MODE)Enum.Parse(typeof(NetConfigData.IP_MODE), val, true);
                    _scanResponse.ModeWlan = netMode;
                }
                catch (Exception)
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }

                key = TLOScanTokens.SSID_WLAN;
                // The SSID is stored as sent with no check, like version, device name and alias.
                _scanResponse.SSIDWlan = responseKeyValues[key];

                key = TLOScanTokens.IP_ADDR_SERVICE;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.IpAddrService = val;

                key = TLOScanTokens.SUBNET_MASK_SERVICE;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseSubnetMask(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.SubnetMaskService = val;

                key = TLOScanTokens.IP_ADDR_WLAN_AP;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseIPAddr(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.IpAddrWlanAP = val;

                key = TLOScanTokens.SUBNET_MASK_WLAN_AP;
                val = responseKeyValues[key];
                if (!ResponseParserTools.ParseSubnetMask(val))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                _scanResponse.SubnetMaskWlanAP = val;

                key = TLOScanTokens.WLAN_AVAILABLE;
                val = responseKeyValues[key];
                bool hasWlan;
                // bool.TryParse accepts "true" or "false" in any case; an unparsable value leaves
                // WlanAvailable false, which makes GetNetInterface choose only between Ethernet
                // and service.
                if (!bool.TryParse(val, out hasWlan))
                {
                    bRet = false;
                    sb.AppendLine(val + " Invalid value for key " + key);
                }
                else
                {
                    _scanResponse.WlanAvailable = hasWlan;
                }
            }
            catch (KeyNotFoundException)
            {
                // The missing-key line follows any invalid-value lines already collected, and
                // fields read before the missing key stay filled in.
                sb.Append("Missing key: ");
                sb.AppendLine(key);
                Error = sb.ToString();
                return false;
            }

            // Error is rewritten only on failure; on success it stays the empty string set at the
            // start.
            if (bRet == false)
            {
                Error = sb.ToString();
            }
            return bRet;
        }

        #endregion
    }
}
