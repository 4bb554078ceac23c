namespace TLOEditor.Communication
{
    /// <summary>
    /// Indicates the result of the communication job.
    /// </summary>
    public enum ComJobError
    {
        /// <summary>
        /// Ordered differently from TransferResult, so map the two by name, never by numeric value.
        /// </summary>
        OK,             // success
        TransmissionErr,// transmission error, timeout while sending data
        ToutErr,        // timeout while receiving ack.
        AbortedErr      // request aborted
    }
}
