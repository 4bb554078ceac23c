namespace TLOEditor.Communication.Scanner
{
    /// <summary>
    /// Provides methods for device inquiry.
    /// </summary>
    internal interface IUdpResponseParser
    {
        /// <summary>
        /// Gets the response of device.
        /// </summary>
        UdpResponseEventArgs Response { get; }

        /// <summary>
        /// Parses the response received asynchronously.
        /// </summary>
        /// <param name="response">Response of remote station.</param>
        /// <returns>True on success, else false.</returns>
        bool Parse(byte[] response);

        /// <summary>
        /// Gets or sets the ip address of remote station.
        /// </summary>
        string RemoteIpAddr { get; set; }

        /// <summary>
        /// Error text if operation does not succeed.
        /// </summary>
        string Error { get; }
   }
}
