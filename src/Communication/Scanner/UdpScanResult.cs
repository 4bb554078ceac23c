namespace TLOEditor.Communication.Scanner
{
    /// <summary>
    /// Result of udp scan operation.
    /// </summary>
    internal enum UdpScanResult
    {
        /// <summary>
        /// Aborted is kept apart from Error, so a user abort can be told from a failure.
        /// </summary>
        Success,    // operation succeeded
        Error,      // operation failed
        Aborted     // operation aborted
    }
}
