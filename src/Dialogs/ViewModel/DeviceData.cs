using System;
using System.Runtime.Serialization;

namespace TLOEditor.Dialogs.ViewModel
{
    /// <summary>
    /// Data of detected ELA device.
    /// This shall serve as base class for both NetworkDevice and SerialDevice
    /// </summary>
    [Serializable]
    [KnownType(typeof(NetworkDeviceData))]
    [KnownType(typeof(SerialDeviceData))]
    public abstract class DeviceData
    {
        /// <summary>
        /// Device Name: Example "ELA"
        /// </summary>
        public abstract string Alias { get; }

        /// <summary>
        /// Interface: Example: "TCP/IP" or "COM5 9600bit"
        /// </summary>
        public abstract string Interface { get; }

        /// <summary>
        /// Firmware Version: Example: "B414"
        /// </summary>
        public abstract string Version { get; }

    } // class DeviceData
}
