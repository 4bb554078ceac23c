using System.Windows;
using System.Windows.Controls;

namespace TLOEditor.Components.Storage
{
    /// <summary>
    /// Property to determine how to communicate with V800.
    /// </summary>
    public enum CommunicationMode
    {
        /// <summary>
        /// Selects whether the channel is network based or serial.
        /// </summary>
        TcpIp,  // via TCP/IP
        ComPort // via COM-port
    }
}
