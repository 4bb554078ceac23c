/*
 * Wraps a TLOScanResponseEventArgs as a DeviceData, passing its alias and version through and
 * building a one-line interface summary from the scan.
 */
using System;
using TLOEditor.Communication;

namespace TLOEditor.Dialogs.ViewModel
{
    [Serializable]
    public class NetworkDeviceData : DeviceData
    {
        public NetworkDeviceData(TLOScanResponseEventArgs scanData)
        {
            ScanData = scanData;
        }

        public TLOScanResponseEventArgs ScanData { get; private set; }

        public override string Alias
        {
            get { return ScanData.Alias; }
        }

        public override string Interface
        {
            get 
            {
                string netName = ScanData.GetNetInterface().ToString();
                string ip = ScanData.IpAddr;
                string subnet = ScanData.SubnetMask;
                string mac = ScanData.MacAddr;
                return string.Format("{0}, {1}, {2}, {3}", netName, ip, subnet, mac); 
            }
        }

        public override string Version
        {
            get { return ScanData.Version; }
        }

    }
}
