namespace TLOEditor.Communication
{
    /// <summary>
    /// Transfer result specifying either success or cause of interrupt.
    /// </summary>
    public enum TransferResult
    {
        /// <summary>
        /// TxAckErr means the device answered but refused, unlike ToutErr, where no answer came.
        /// </summary>
        Success,            // success
        ToutErr,            // timeout while receiving ack.
        TransmissionErr,    // transmission error, timeout while sending data
        RxInvalidData,      // invalid data has been received
        TxAckErr,           // negative ack. received
        /// <summary>
        /// IntAborted comes from within the program and ExtAborted from outside, so callers can
        /// tell them apart.
        /// </summary>
        IntAborted,         // internal abort operation
        ExtAborted          // external interrupt
    }
}
