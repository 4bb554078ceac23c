using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Event argument for the TransmissionCompletedEvent
    /// </summary>
    public class TransmissionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// ComProtocol
        /// </summary>
        public IComProtocolEx ComProtocol { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comProtocol">IComProtocol</param>
        public TransmissionCompletedEventArgs(IComProtocolEx comProtocol)
        {
            // A completion event must always carry its protocol object.
            if (comProtocol == null)
            {
                throw new ArgumentNullException("comProtocol");
            }

            ComProtocol = comProtocol;
        }
    }
}
