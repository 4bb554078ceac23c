using System;

namespace TLOEditor.Communication
{
    public class ComChannelClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicate closed by remote station true = the remote station requested disconnect,
        /// false =  the remote station terminated the connection by turning off its PC or other means.
        /// </summary>
        public bool Gracefully{ get; private set; }

        /// <summary>
        /// Gracefully is true for a requested disconnect and false when the link just dropped.
        /// </summary>
        public ComChannelClosedEventArgs(bool gracefully)
        {
            Gracefully = gracefully;
        }
    }
}
