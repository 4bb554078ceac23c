/*
 * Holds the network settings entered for one device and copies the part for its selected interface
 * into a UDP or TCP config object. It reuses the address, mode and name properties it inherits,
 * and adds a WLAN password, a target config IP and the chosen NetInterface. SetNetInterface must
 * set that interface before ToUdpConfig or ToTcpConfig is called. Both conversion methods share
 * ToNetConfigData, which picks the Ethernet or the WLAN fields from that interface.
 */
using System;

namespace TLOEditor.Communication
{
    public class TLONetConfig : TLOScanResponseEventArgs
    {
        /// <summary>
        /// Set by SetNetInterface; decides which set of inherited fields ToNetConfigData copies.
        /// </summary>
        private NetInterface _netInterface;

        /// <summary>
        /// Ctor
        /// </summary>
        public TLONetConfig() 
        {
            // Both start as empty strings, so a config built before they are set carries "" rather
            // than null.
            Password = "";
            ConfigIp = "";
        }
             
        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            set;
            get;
        }

        /// <summary>
        /// GetNetInterface
        /// </summary>
        /// <returns></returns>
        public override NetInterface GetNetInterface()
        {
            return _netInterface;
        }

        /// <summary>
        /// SetNetInterface
        /// </summary>
        /// <param name="netInterface"></param>
        public void SetNetInterface(NetInterface netInterface)
        {
            _netInterface = netInterface;
        }

        /// <summary>
        /// ConfigIp
        /// </summary>
        public string ConfigIp
        {
            set;
            get;
        }
        
        /// <summary>
        /// ToUdpConfig
        /// </summary>
        /// <returns></returns>
        public TLOUdpConfigData ToUdpConfig()
        {
            TLOUdpConfigData configData = new TLOUdpConfigData();
            // The new object is filled through its NetConfigData base, so the one object is both
            // filled and returned.
            NetConfigData netData = configData;
            ToNetConfigData(ref netData);
            return configData;
        }

        /// <summary>
        /// ToTcpConfig
        /// </summary>
        /// <returns></returns>
        public TLOTcpConfigData ToTcpConfig()
        {
            TLOTcpConfigData configData = new TLOTcpConfigData();
            // Same pattern as ToUdpConfig, only the concrete type differs.
            NetConfigData netData = configData;
            ToNetConfigData(ref netData);
            return configData;
        }

        /// <summary>
        /// ToNetConfigData
        /// </summary>
        /// <param name="configData"></param>
        private void ToNetConfigData(ref NetConfigData configData)
        {
            // ConfigIp is copied for any interface, before the branch that may throw.
            configData.ConfigIp = ConfigIp;
            // ETH and ETH_SERVICE both produce an ETH config; WLAN and WLAN_AP both produce a WLAN
            // config.
            if (this.GetNetInterface() == NetInterface.ETH || this.GetNetInterface() == NetInterface.ETH_SERVICE)
            {
                configData.HostName = HostName;
                configData.Alias = Alias;
                configData.Interface = NetConfigData.ConfigInterface.ETH;
                configData.MacAddr = MacAddrEth;
                configData.EthMode = ModeEth;
                // DNS servers and gateway are only copied when non-empty, so otherwise the target
                // keeps its own value. Netmask and IP are copied as they are.
                if (!string.IsNullOrEmpty(Dns1Eth))
                {
                    configData.EthDns1 = Dns1Eth;
                }
                if (!string.IsNullOrEmpty(Dns2Eth))
                {
                    configData.EthDns2 = Dns2Eth;
                }
                if (!string.IsNullOrEmpty(GatewayEth))
                {
                    configData.EthGateway = GatewayEth;
                }
                configData.EthNetmask = SubnetMaskEth;
                configData.EthIP = IpAddrEth;
            }
            else if (this.GetNetInterface() == NetInterface.WLAN || this.GetNetInterface() == NetInterface.WLAN_AP)
            {
                configData.HostName = HostName;
                configData.Alias = Alias;
                configData.Interface = NetConfigData.ConfigInterface.WLAN;
                configData.MacAddr = MacAddrWlan;
                configData.WlanMode = ModeWlan;
                if (!string.IsNullOrEmpty(Dns1Wlan))
                {
                    configData.WlanDns1 = Dns1Wlan;
                }
                if (!string.IsNullOrEmpty(Dns2Wlan))
                {
                    configData.WlanDns2 = Dns2Wlan;
                }
                if (!string.IsNullOrEmpty(GatewayWlan))
                {
                    configData.WlanGateway = GatewayWlan;
                }
                configData.WlanNetmask = SubnetMaskWlan;
                configData.WlanIP = IpAddrWlan;
                configData.WlanSSID = SSIDWlan;
                // The password is only sent on the WLAN side, as the passphrase.
                configData.WlanPassphrase = Password;
            }
            else
            {
                // Any other interface value makes both ToUdpConfig and ToTcpConfig throw
                // ArgumentException.
                throw new ArgumentException(this.GetNetInterface().ToString() + " not supported");
            }
        }
    }

}
