using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// IComChannel implementation handles general communication according to interface.
    /// The interface is designed for asynchronous communication.
    /// The clients TransmitAsync and DataReceived methods may be called on different thread.
    /// The interface is driven by an external source, which calls the methods of this interface and thus
    /// controls the time and the context in which these methods are called.
    /// All callback events are called in the context of this thread.
    /// </summary>
    public interface IComChannel
    {
        /// <summary>
        /// generates DataReceived event
        /// </summary>
        event EventHandler<EventArgs> RxData;

        /// <summary>
        /// generates ProtocolEot event
        /// </summary>
        event EventHandler<ComResultEventArgs> Eot;

        /// <summary>
        /// IsConnected of peer returns false
        /// </summary>
        event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;
        
        /// <summary>
        /// True when connected.
        /// <remarks>Effective with .Net 4.0: Using TcpClient is thread safe.</remarks>
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Indicates busy status of communication channel.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// The description of the current connection.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Get connect error. Is set synchronously when calling method Connect().
        /// </summary>
        string ConnectError { get; }

        /// <summary>
        /// synchronous (blocking) connect to comm channel
        /// </summary>
        /// <returns>true on success</returns>
        bool Connect();

        /// <summary>
        /// disconnect comm channel immediately, ignore if already disconnected
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Read received bytes from internal FIFO. Not thread save.
        /// </summary>
        byte[] Read();

        /// <summary>
        /// clear receive buffer
        /// </summary>
        void ClearReadBuffer();

        /// <summary>
        /// Transmit data to target and triggers raising of EOT event when all bytes have been sent.
        /// </summary>
        /// <param name="buffer">Information to send</param>
        /// <param name="offset">Zero-based byte offset in the buffer parameter at which to begin copying bytes to the current data stream.</param>
        /// <param name="count">Number of bytes to copy. A integer greater or equal 0; otherwise, an exception is thrown."/></param>
        void TransmitAsync(byte[] buffer, int offset, int count);
    }
}
