namespace TLOEditor.Communication
{
    /// <summary>
    /// Transfer mode specifying either write or read with V800 device.
    /// </summary>
    public enum TransferMode 
    { 
        /// <summary>
        /// Tells IComProtocolEx.Start which direction to move data.
        /// </summary>
        Write,  // write operation
        Read    // read operation
    }
}
