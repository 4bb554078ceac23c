/*
 * Event data for a finished transfer: a TransferResult plus an error text.
 */
using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// 
    /// </summary>
    public class TLOResponseEventArgs : EventArgs
    {
        /// <summary>
        /// 
        /// </summary>
        public TLOResponseEventArgs()
        {
            // Error starts as an empty string, not null, so handlers can test its length without a
            // null check.
            Error = "";
        }


        /// <summary>
        /// 
        /// </summary>
        public TransferResult Result { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Error { get; set; }

    }
}
