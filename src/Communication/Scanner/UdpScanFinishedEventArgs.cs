/*
 * Event data handed out when a UDP scan finishes, holding its result and a list of error messages.
 */
using System;
using System.Collections.Generic;

namespace TLOEditor.Communication.Scanner
{
    /// <summary>
    /// </summary>
    internal class UdpScanFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// </summary>
        public UdpScanFinishedEventArgs(UdpScanResult result)
        {
            Result = result;
            // The list starts empty, not null; the private setter keeps the list itself fixed,
            // while its contents can still change.
            ErrMessage = new List<string>();
        }

        /// <summary>
        /// </summary>
        public UdpScanResult Result { get; set; }

        /// <summary>
        /// </summary>
        public List<string> ErrMessage { get; private set; }
    }
}
