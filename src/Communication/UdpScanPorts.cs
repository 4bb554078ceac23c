namespace TLOEditor.Communication
{
    /// <summary>
    /// UDP scan ports.
    /// </summary>
    internal enum UdpScanPorts
    {
        /// <summary>
        /// Inquiries are sent from one port and replies expected on another, so both must match the
        /// device.
        /// </summary>
        UDPTxPort = 20000, // UDP tx port for device inquiry
        UDPRxPort = 20100  // UDP rx port of inquiry response
    }
}
