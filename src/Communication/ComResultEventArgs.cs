using System;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Event args for IComProtocol.Finished event.
    /// </summary>
    public class ComResultEventArgs : EventArgs
    {
        /// <summary>
        /// True on success otherwise false
        /// </summary>
        public bool Result { get; private set; }

        public string Error { get; private set; }

        public ComResultEventArgs(bool result, string error)
        {
            // The error text must not be null; use an empty string for none.
            if (error == null)
                throw new ArgumentNullException("error");

            Result = result;
            Error = error;
        }
    }
}
