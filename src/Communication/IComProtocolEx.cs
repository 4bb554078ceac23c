using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Defines methods, properties and events to manage and execute communication protocol.
    /// </summary>
    public interface IComProtocolEx
    {
        /// <summary>
        /// Gets or sets the transfer mode.
        /// </summary>
        TransferMode TransferMode { get; set; }

        /// <summary>
        /// Gets com key array 
        /// </summary>
        int[] ComChannelKeys { get; }

        /// <summary>
        /// Gets com channel instances  
        /// </summary>
        ComJobDispatcher[] ComChannels { get; }

        /// <summary>
        /// Gets active com channel  
        /// </summary>
        ComJobDispatcher ActiveComChannel { get; }

        /// <summary>
        /// Gets or sets the packet size to transmit.
        /// </summary>
        int PacketSize { get; set; }

        /// <summary>
        /// Gets the result of the transmission.
        /// </summary>
        TransferResult Result { get; }

        /// <summary>
        /// Indicates whether progress is available.
        /// </summary>
        bool ProgressAvailable { get; }

        /// <summary>
        /// Indicates whether to disconnect from device.
        /// </summary>
        bool DisconnectRequired { get; }

        /// <summary>
        /// Gets the number of bytes to transmit.
        /// </summary>
        int BytesToTransmit { get; }

        /// <summary>
        /// Gets the number of bytes transmitted.
        /// </summary>
        int BytesTransmitted { get; }

        /// <summary>
        /// Gets the number of bytes to receive.
        /// </summary>
        int BytesToReceive { get; }

        /// <summary>
        /// Gets the number of bytes received.
        /// </summary>
        int BytesReceived { get; }

        /// <summary>
        /// Sets the comm channel array.
        /// </summary>
        /// <param name="comChannels">New com channels instances</param>
        void SetComChannels(ComJobDispatcher[] comChannels);

        /// <summary>
        /// Executes a transmit request to device.
        /// </summary>
        void Start();

        /// <summary>
        /// Aborts running request
        /// </summary>
        void Abort();

        /// <summary>
        /// Is fired when execution request of communication protocol has completed.
        /// </summary>
        event EventHandler<ComResultEventArgs> Finished;
   }
}
