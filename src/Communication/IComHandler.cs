using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Defines methods, properties and events to manage operation and communication with device.
    /// This interface provides methods to write/read data with show progress dialog.
    /// </summary>
    internal interface IComHandler
    {
        /// <summary>
        /// Connects to device.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects from device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Transmits data (write, read) to device and shows progress dialog if requested.
        /// </summary>
        /// <param name="comProtocol">Communication protocol.</param>
        /// <param name="packetSize">Packet size to transmit.</param>
        /// <param name="txDlg">Shows transmission dialog if true (default), otherwise not.</param>
        void Transmit(IComProtocolEx comProtocol, int packetSize, bool txDlg = true);

        /// <summary>
        /// Sets the ComChannel.
        /// </summary>
        IComChannel ComChannel { set; }

        /// <summary>
        /// Indicates connection status of communication channel.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Is fired when connection state has been changed.
        /// </summary>
        event EventHandler<EventArgs> ConnectionStateChanged;

        /// <summary>
        /// Is fired when transmission has been finished.
        /// </summary>
        event EventHandler<TransmissionCompletedEventArgs> TransmissionCompleted;

        /// <summary>
        /// Is fired when connecting to device asynchronously has been finished.
        /// </summary>
        event EventHandler<EventArgs> ConnectAsyncCompleted;
    }
}
