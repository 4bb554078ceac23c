/*
 * Holds one device's scan reply as separate settings for its Ethernet, WLAN, service and WLAN
 * access point interfaces. GetNetInterface works out which interface the reply arrived on by
 * comparing the inherited RemoteIpAddr with the stored addresses. The IpAddr, MacAddr and
 * SubnetMask properties then return that interface's values. TLOScanResponseParser fills the
 * object field by field, so RemoteIpAddr and the address fields must be set before these
 * properties give a meaningful answer.
 */
using System;
using TLOEditor.Communication.Scanner;

namespace TLOEditor.Communication
{
    /// <summary>
    /// </summary>
    [Serializable]
    public class TLOScanResponseEventArgs : UdpResponseEventArgs
    {
        /// <summary>
        /// </summary>
        public enum NetInterface
        {
            /// <summary>
            /// </summary>
            ETH,

            /// <summary>
            /// </summary>
            ETH_SERVICE,

            /// <summary>
            /// </summary>
            WLAN,

            /// <summary>
            /// </summary>
            WLAN_AP
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TLOScanResponseEventArgs()
        {
            // Version starts empty rather than null; the other strings stay null until they are
            // set.
            Version = "";
        }

        /// <summary>
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// </summary>
        public string IpAddrEth { get; set; }

        /// <summary>
        /// </summary>
        public string SubnetMaskEth { get; set; }

        /// <summary>
        /// </summary>
        public string MacAddrEth { get; set; }

        /// <summary>
        /// </summary>
        public string GatewayEth { get; set; }

        /// <summary>
        /// </summary>
        public string Dns1Eth { get; set; }

        /// <summary>
        /// </summary>
        public string Dns2Eth { get; set; }

        /// <summary>
        /// </summary>
        public NetConfigData.IP_MODE ModeEth { get; set; }

        /// <summary>
        /// </summary>
        public string IpAddrWlan { get; set; }

        /// <summary>
        /// </summary>
        public string SubnetMaskWlan { get; set; }

        /// <summary>
        /// </summary>
        public string MacAddrWlan { get; set; }

        /// <summary>
        /// </summary>
        public string GatewayWlan { get; set; }

        /// <summary>
        /// </summary>
        public string Dns1Wlan { get; set; }

        /// <summary>
        /// </summary>
        public string Dns2Wlan { get; set; }

        /// <summary>
        /// </summary>
        public NetConfigData.IP_MODE ModeWlan { get; set; }

        /// <summary>
        /// </summary>
        public string SSIDWlan { get; set; }

        /// <summary>
        /// </summary>
        public bool WlanAvailable { get; set; }


        /// <summary>
        /// </summary>
        public string IpAddrService { get; set; }

        /// <summary>
        /// </summary>
        public string SubnetMaskService { get; set; }

        /// <summary>
        /// </summary>
        public string IpAddrWlanAP { get; set; }

        /// <summary>
        /// </summary>
        public string SubnetMaskWlanAP { get; set; }

        /// <summary>
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// </summary>
        public string Alias { get; set; }

        #region Properties

        /// <summary>
        /// </summary>
        public override string IpAddr
        {
            get
            {
                // The fallback after the switch is reached only by a value outside the enum, and
                // it returns the service address.
                switch (GetNetInterface())
                {
                    case NetInterface.ETH:
                        return IpAddrEth;
                    case NetInterface.ETH_SERVICE:
                        return IpAddrService;
                    case NetInterface.WLAN:
                        return IpAddrWlan;
                    case NetInterface.WLAN_AP:
                        return IpAddrWlanAP;
                }
                return IpAddrService;
            }
        }

        /// <summary>
        /// </summary>
        public override string MacAddr
        {
            get
            {
                switch (GetNetInterface())
                {
                    case NetInterface.ETH:
                        return MacAddrEth;
                    // The service interface has no MAC field of its own and reports the Ethernet
                    // MAC, just as the access point reports the WLAN MAC.
                    case NetInterface.ETH_SERVICE:
                        return MacAddrEth;
                    case NetInterface.WLAN:
                        return MacAddrWlan;
                    case NetInterface.WLAN_AP:
                        return MacAddrWlan;
                }
                return MacAddrEth;
            }
        }

        /// <summary>
        /// </summary>
        public string SubnetMask
        {
            get
            {
                // This follows the same interface choice as IpAddr, so the mask returned always
                // pairs with the address returned there.
                switch (GetNetInterface())
                {
                    case NetInterface.ETH:
                        return SubnetMaskEth;
                    case NetInterface.ETH_SERVICE:
                        return SubnetMaskService;
                    case NetInterface.WLAN:
                        return SubnetMaskWlan;
                    case NetInterface.WLAN_AP:
                        return SubnetMaskWlanAP;
                }
                return SubnetMaskService;
            }
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// </summary>
        public virtual NetInterface GetNetInterface()
        {
            // Without WLAN the reply came over either the Ethernet address or the service
            // interface: RemoteIpAddr equal to IpAddrEth gives ETH, and any other sender gives
            // ETH_SERVICE.
            if (WlanAvailable == false)
            {
                if (RemoteIpAddr == IpAddrEth)
                {
                    return NetInterface.ETH;
                }
                return NetInterface.ETH_SERVICE;
            }

            // With WLAN, addresses are tried in the order WLAN, access point, Ethernet, and the
            // first exact match wins; no match means the service interface. Comparison is plain
            // string equality, so two spellings of the same address do not match, and if two
            // interfaces share an address string the earlier check wins.
            if (RemoteIpAddr == IpAddrWlan)
            {
                return NetInterface.WLAN;
            }

            if (RemoteIpAddr == IpAddrWlanAP)
            {
                return NetInterface.WLAN_AP;
            }

            if (RemoteIpAddr == IpAddrEth)
            {
                return NetInterface.ETH;
            }
            return NetInterface.ETH_SERVICE;
        }

        #endregion
    }
}
