/*
 * Base for protocols that run their transfer on ComJobDispatcher channels and report one overall
 * outcome. A caller hands over the dispatchers with SetComChannels, subscribes Finished, then
 * calls Start, which hooks the dispatcher events and starts the first dispatcher. When that
 * dispatcher finishes, the handler unhooks it, maps its ComJobError to a TransferResult, collects
 * extra text from a hook, and raises Finished with success or failure. Byte counters and Abort are
 * forwarded to the first dispatcher, and subclasses change behaviour through the virtual handlers
 * and the two hooks.
 */
using System;

namespace TLOEditor.Communication
{
    class ComProtocolExBase : IComProtocolEx
    {
        protected int _mainComChannelKey;
        protected int _codePage = 437;
        protected int _responseToutms = 10000;

        public ComProtocolExBase()
        {
            // The key array is built from the field's current value; the MainComChannelKey setter
            // keeps slot 0 in step with it afterwards, so the array has a single entry unless a
            // subclass replaces it.
            ComChannelKeys = new int[] { _mainComChannelKey };
            // Default only; CommunicationHandler.Transmit overwrites it with its own packetSize
            // argument before Start.
            PacketSize = 1500;

            Result = TransferResult.Success;
            ProgressAvailable = false;
            DisconnectRequired = false;
      }

        // subclasses may overwrite
        public virtual int MainComChannelKey
        {
            get
            {
                return _mainComChannelKey;
            }
            set
            {
                _mainComChannelKey = value;

                // apply changes
                ComChannelKeys[0] = _mainComChannelKey;
            }
        }

        // subclasses may overwrite
        public virtual int ResponseToutms
        {
            get
            {
                return _responseToutms;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("ResponseToutms <=0");

                _responseToutms = value;
            }
        }

        #region IComProtocolEx members
        public virtual TransferMode TransferMode
        {
            get;
            set;
        }

        public int[] ComChannelKeys { get; protected set; }

        public ComJobDispatcher[] ComChannels { get; protected set; }
        
        public ComJobDispatcher ActiveComChannel { get; protected set; }

        public virtual int PacketSize { get; set; }

        public TransferResult Result { get; protected set; }

        public bool ProgressAvailable { get; protected set; }

        public bool DisconnectRequired { get; protected set; }

        public virtual int BytesToTransmit
        {
            get
            {
                // The counters read the first dispatcher only and throw until SetComChannels has
                // supplied the channels.
                if (ComChannels == null)
                    throw new InvalidOperationException("No ComChannel available");

                return ComChannels[0].BytesToTransmit;
            }
        }

        public virtual int BytesTransmitted
        {
            get
            {
                if (ComChannels == null)
                    throw new InvalidOperationException("No ComChannel available");

                return ComChannels[0].BytesTransmitted;
            }
        }

        public virtual int BytesReceived
        {
            get
            {
                if (ComChannels == null)
                    throw new InvalidOperationException("No ComChannel available");

                return ComChannels[0].BytesReceived;
            }
        }

        public virtual int BytesToReceive
        {
            get
            {
                // The base class cannot report how many bytes a read will bring;
                // CommunicationHandler reads this only for Read transfers with ProgressAvailable
                // set and treats a negative value as unknown.
                throw new System.NotSupportedException();
            }
        }

        public void SetComChannels(ComJobDispatcher[] comChannels)
        {
            if (comChannels == null)
                throw new ArgumentNullException("comChannels");

            // The array must match ComChannelKeys one to one, so with the default single key
            // exactly one non-null dispatcher is accepted.
            if (comChannels.Length != ComChannelKeys.Length)
                throw new ArgumentException("comChannels.Length != ComChannelKeys.Length");

            foreach (var c in comChannels)
            {
                if (c == null)
                    throw new ArgumentNullException("comChannels Element == null");
            }

            ComChannels = comChannels;
            // The first dispatcher becomes the active one before the hook runs, so
            // SetComChannelsHook can already use ActiveComChannel.
            ActiveComChannel = ComChannels[0];

            SetComChannelsHook();
        }

        public virtual void Start()
        {
            // Handlers are attached before the dispatcher starts because it can finish inside its
            // own Start: with an empty JobList, Start calls Finish at once and this Finished
            // handler must already be in place. SetComChannels has to be called first.
            AttachComChannel(ComChannels[0]);
            ComChannels[0].Start();
        }

        public virtual void Abort()
        {
            if (ComChannels == null)
                throw new InvalidOperationException("No ComChannel available");

            ComChannels[0].Abort();
        }

        public event EventHandler<ComResultEventArgs> Finished;
        protected void OnFinished(ComResultEventArgs eventArgs)
        {
            // Subscribe before Start: a dispatcher that finishes with no listener here makes this
            // throw on whatever thread raised the dispatcher's Finished event.
            if (Finished == null)
                throw new InvalidOperationException("Finished Event must have a listener.");

            Finished(this, eventArgs);
        }

        #endregion

        protected void AttachComChannel(ComJobDispatcher comJobDispatcher)
        {
            comJobDispatcher.Finished += ComJobDispatcher_Finished;
            comJobDispatcher.TimedOut += ComJobDispatcher_TimedOut;

            comJobDispatcher.ComJobFinished += ComJobDispatcher_ComJobFinished;
            comJobDispatcher.ComJobRxData += ComJobDispatcher_ComJobRxData;
        }

        protected void DetachComChannel(ComJobDispatcher comJobDispatcher)
        {
            comJobDispatcher.Finished -= ComJobDispatcher_Finished;
            comJobDispatcher.TimedOut -= ComJobDispatcher_TimedOut;

            comJobDispatcher.ComJobFinished -= ComJobDispatcher_ComJobFinished;
            comJobDispatcher.ComJobRxData -= ComJobDispatcher_ComJobRxData;
        }

        protected TransferResult EvaluateComChannelResult(ComJobDispatcher comJobDispatcher)
        {
            // Maps the four known dispatcher errors; any other ComJobError value throws
            // NotImplementedException, so a new error code needs a case here.
            if (comJobDispatcher.Error == ComJobError.OK)
                return TransferResult.Success;
            else if (comJobDispatcher.Error == ComJobError.AbortedErr)
                return TransferResult.ExtAborted;
            else if (comJobDispatcher.Error == ComJobError.ToutErr)
                return TransferResult.ToutErr;
            else if (comJobDispatcher.Error == ComJobError.TransmissionErr)
                return TransferResult.TransmissionErr;
            else
                throw new NotImplementedException("ComJobError");
        }

        #region Com event handlers

        protected virtual void ComJobDispatcher_ComJobFinished(object sender, ComJobDispatcherArgs e)
        {
        }

        protected virtual void ComJobDispatcher_TimedOut(object sender, ComJobDispatcherArgs e)
        {
        }

        protected virtual void ComJobDispatcher_Finished(object sender, ComJobDispatcherFinishedArgs e)
        {
            ComJobDispatcher tSender = (ComJobDispatcher)sender;
            // Detaching first keeps a later Start on the same dispatcher from calling this
            // protocol's handlers twice.
            DetachComChannel(tSender);
            Result = EvaluateComChannelResult(tSender);

            string tError;
            ComJobDispatcher_FinishedHook(sender, out tError);

            // The dispatcher text and the hook text are joined with CRLF, and success is reported
            // only when the mapped result is Success; for example a timeout yields ToutErr and
            // Finished with false.
            OnFinished(new ComResultEventArgs(Result == TransferResult.Success, e.Error + "\r\n" + tError));
        }

        protected virtual void ComJobDispatcher_ComJobRxData(object sender, ComJobDispatcherArgs e)
        {
        }
        #endregion
        #region protected hooks
        protected virtual void SetComChannelsHook()
        {
        }

        /// <summary>
        /// Subclasses return extra error text here; the base supplies an empty string.
        /// </summary>
        protected virtual void ComJobDispatcher_FinishedHook(object sender, out string error)
        {
            error = "";
        }
        #endregion
    }
}
