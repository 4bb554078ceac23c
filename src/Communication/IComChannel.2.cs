using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Defines methods to communicate with the device via a communication channel.
    /// </summary>
    public interface IComChannel
    {
        #region Properties

        /// <summary>
        /// Indicates connection status of communication channel.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Indicates busy status of communication channel.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Description of communication channel.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Free text describing reason for connect failure.
        /// </summary>
        string ConnectError { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Opens communication channel.
        /// </summary>
        /// <returns>True on success.</returns>
        bool Connect();

        /// <summary>
        /// Closes communication channel.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Writes data on communication channel.
        /// </summary>
        /// <param name="buffer">Data to write.</param>
        /// <param name="offset">Start position in buffer.</param>
        /// <param name="count">Number of bytes to write.</param>
        void TransmitAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Reads received data from communication channel.
        /// </summary>
        /// <returns>Byte array on success, else null.</returns>
        byte[] Read();

        /// <summary>
        /// Clears the read buffer.
        /// </summary>
        void ClearReadBuffer();

        #endregion

        #region Events

        /// <summary>
        /// Fires when transmission of data has finished.
        /// </summary>
        event EventHandler<ComResultEventArgs> Eot;

        /// <summary>
        /// Fires when data arrives on communication channel.
        /// </summary>
        event EventHandler<EventArgs> RxData;

        /// <summary>
        /// Fires when communication channel has been closed by remote station.
        /// </summary>
        event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;

        #endregion
    }
}
