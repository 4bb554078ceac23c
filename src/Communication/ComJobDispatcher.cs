using System;
using System.Collections.Generic;
using System.Threading;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Class to send and receive a sequence (list) of ComJobs on a IComChannel.
    /// Uses asynchronous logic. Calling thread is not blocked.
    /// </summary>
    /// <remarks>
    /// recommended call sequence:
    /// - create Instance (need a valid IComChannel as parameter)
    /// - set JobList (may be done right here)
    /// - Start
    /// - (DONT SET JobList AGAIN ! ! !)
    /// - (reuse Instance -> new set of jobs)
    /// - set JobList (may not be done right here)
    /// - Start
    /// </remarks>
    public class ComJobDispatcher : IDisposable
    {
        /// <summary>
        /// Zero means each job's data is queued as one buffer and sent with a single TransmitAsync
        /// call.
        /// </summary>
        public const int PacketSizeNoPackets = 0;

        // channel to communicate on
        IComChannel _comChannel;

        protected bool _abort = false;
        bool _dataReceived = false;

        // packet logic
        int _currentJobIndex = 0;
        /// <summary>
        /// Holds the pieces of the current job only; it is refilled when the next job begins.
        /// </summary>
        Queue<byte[]> _packetQueue = new Queue<byte[]>();
        /// <summary>
        /// Count of packets still waiting for an Eot on the current job; it reaches zero when the
        /// last one is confirmed.
        /// </summary>
        int _packetCount = 0;
        int _currentPacketSize = 0;

        int _packetSize;

        ComJobError _error = ComJobError.OK;

        List<ComJob> _jobList = new List<ComJob>();

        // timeout logic
        bool _disposed = false;
        /// <summary>
        /// Created stopped; each use is armed one-shot by TriggerTout and disarmed by StopTout.
        /// </summary>
        System.Threading.Timer _toutTimer;
        /// <summary>
        /// Set by the timer callback through Interlocked; once above zero, TriggerTout no longer
        /// re-arms the timer in this run.
        /// </summary>
        int _toutRaised = 0;
        object _syncToutTimer = new object();

        /// <summary>
        /// Reset when a job starts and set once all its packets are sent, or on a transmit error,
        /// so a reply or timeout is never handled before the last Eot.
        /// </summary>
        ManualResetEvent _eotCompleteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Starts true so JobList can be set before the first Start; it is false only while a run
        /// is active.
        /// </summary>
        bool _finished = true;

        #region Public memers
        /// <summary>
        /// Create a new ComJobDispatcher class to send and receive the jobs on comChannel.
        /// </summary>
        /// <param name="comChannel">Channel to communicate</param>
        public ComJobDispatcher(IComChannel comChannel)
        {
            if (comChannel == null)
                throw new ArgumentNullException("comChannel");

            PacketSize = PacketSizeNoPackets;
            _comChannel = comChannel;

            // Infinite due time and period mean the timer is created without firing.
            _toutTimer = new System.Threading.Timer(ToutTimer, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// List of ComJobs.
        /// <see cref="Start"/>
        /// </summary>
        public List<ComJob> JobList
        {
            get { return _jobList; }
            set
            {
                // Replacing the list mid-run would move _currentJobIndex onto a different list.
                if (!_finished)
                    throw new InvalidOperationException("ComJobDispatcher not finished");

                if (value == null)
                    throw new ArgumentNullException("JobList");

                _jobList = value;

                // Totals are recomputed here only; changing a job's Data after this leaves
                // BytesToTransmit stale.
                BytesToTransmit = CalcBytesToTransmit();
                BytesTransmitted = 0;
                BytesReceived = 0;
            }
        }

        /// <summary>
        /// Statistical information: BytesToTransmit for the entire JobList.
        /// </summary>
        public int BytesToTransmit { get; protected set; }

        /// <summary>
        /// Statistical information: Amount of Bytes transmitted currently.
        /// </summary>
        public int BytesTransmitted { get; protected set; }

        /// <summary>
        /// Statistical information: Amount of Bytes received currently.
        /// </summary>
        public int BytesReceived { get; protected set; }

        /// <summary>
        /// Size of packets to transmit.
        /// </summary>
        /// <remarks>
        /// Do not break up the transmission into smaller packets.
        /// PacketSize == PacketSizeNoPackets (default);
        /// </remarks>
        public int PacketSize
        {
            get { return _packetSize; }
            set
            {
                // A negative size is treated as "no packets" and is not rejected.
                if (value < 0)
                    _packetSize = PacketSizeNoPackets;
                else
                    _packetSize = value;
            }
        }

        /// <summary>
        /// The ComChannel given to constructor.
        /// </summary>
        public IComChannel ComChannel
        {
            get { return _comChannel; }
        }

        /// <summary>
        /// Error detail. Valid after Finished event.
        /// </summary>
        public ComJobError Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Start dispatching JobList.
        /// </summary>
        public void Start()
        {
            if (_disposed)
                throw new ObjectDisposedException("ComJobDispatcher");

            if (!_finished)
                throw new InvalidOperationException("ComJobDispatcher not finished");

            // Clears the previous run's state so that Error describes this run only.
            _error = ComJobError.OK;
            _abort = false;
            _finished = false;

            _toutRaised = 0;

            BytesTransmitted = 0;
            BytesReceived = 0;

            // -1 makes the first TransmitNextItem move to index 0 and suppresses a ComJobFinished
            // for a job that did not run.
            _currentJobIndex = -1;  // no job yet
            _packetQueue.Clear();

            // Handlers are attached per run and removed in Finish, so a finished dispatcher
            // ignores channel events.
            _comChannel.Eot += HandleComChannelEot;
            _comChannel.RxData += HandleComChannelRxData;

            // With an empty JobList this finishes at once, and Finished is raised on the calling
            // thread before Start returns.
            TransmitNextItem();
        }

        /// <summary>
        /// Abort dispatching. Prepare to finish.
        /// </summary>
        public void Abort()
        {
            // Only a flag; the run stops at the next packet or job boundary in TransmitNextItem,
            // not in the middle of a transfer.
            _abort = true;
            _error = ComJobError.AbortedErr;
        }

        /// <summary>
        /// Clears the Joblist.
        /// </summary>
        public void ClearJobList()
        {
            if (!_finished)
                throw new InvalidOperationException("ComJobDispatcher not finished");

            _jobList.Clear();
        }
        #endregion

        #region internals
        /// <summary>
        /// Every ending path goes through here, so handlers are always detached before Finished is
        /// raised.
        /// </summary>
        void Finish(ComJobDispatcherFinishedArgs eventArgs)
        {
            _finished = true;
            _comChannel.Eot -= HandleComChannelEot;
            _comChannel.RxData -= HandleComChannelRxData;
            OnFinished(eventArgs);
        }

        int CalcBytesToTransmit()
        {
            int bytes = 0;

            foreach (ComJob j in _jobList)
                bytes += j.Data.Length;

            return bytes;
        }

        /// <summary>
        /// Example: 3200 bytes with PacketSize 1500 give packets of 1500, 1500 and 200. Empty data
        /// adds one empty buffer, so every job sends at least one packet.
        /// </summary>
        void AddToPacketQueue(byte[] data)
        {
            if (PacketSize == PacketSizeNoPackets || data.Length == 0)
            {
                _packetQueue.Enqueue(data);
            }
            else
            {
                int bytesLeft = data.Length;
                int index = 0;

                while (bytesLeft > 0)
                {
                    int size = (bytesLeft >= PacketSize) ? PacketSize : bytesLeft;

                    byte[] sub = new byte[size];

                    Array.Copy(data, index, sub, 0, size);

                    index += size;
                    bytesLeft -= size;

                    _packetQueue.Enqueue(sub);
                }
            }
        }

        void TransmitNextItem()
        {
            // Kept so ComJobFinished can be raised for the job that has just ended after the index
            // moves on.
            int lastJobIndex = _currentJobIndex;

            if (_packetQueue.Count > 0)
            {
                // still items in packet queue -> transmit next item

                if (CheckAbort())
                    return;

                TransmitNextPacket();
            }
            else
            {
                if (++_currentJobIndex < _jobList.Count)
                {
                    if (lastJobIndex >= 0) // no event for first job
                        OnComJobFinished(new ComJobDispatcherArgs(_jobList[lastJobIndex]));

                    if (CheckAbort())
                        return;

                    // The response is cleared and the read buffer flushed before sending, so stale
                    // bytes are not counted as this job's reply.
                    _jobList[_currentJobIndex].ClearResponse();
                    AddToPacketQueue( _jobList[_currentJobIndex].Data );
                    // Set before the first packet goes out, because its Eot decrements this count.
                    _packetCount = _packetQueue.Count;
                    _dataReceived = false;

                    // Must be reset before transmitting, or a fast reply could find the event
                    // still set from the previous job.
                    _eotCompleteEvent.Reset();
                    _comChannel.ClearReadBuffer();

                    TransmitNextPacket();
                }
                else
                {
                    // transmission finished

                    if (lastJobIndex >= 0) // no event for first job
                        OnComJobFinished(new ComJobDispatcherArgs(_jobList[lastJobIndex]));

                    Finish(new ComJobDispatcherFinishedArgs(_error, ""));
                }
            }
        }

        void TransmitNextPacket()
        {
            byte[] pac = _packetQueue.Dequeue();

            _currentPacketSize = pac.Length;
            _comChannel.TransmitAsync(pac, 0, pac.Length);
        }

        bool CheckAbort()
        {
            if (_abort)
            {
                Finish(new ComJobDispatcherFinishedArgs(_error, ""));
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Runs on the channel's thread once per transmitted packet.
        /// </summary>
        void HandleComChannelEot(object sender, ComResultEventArgs e)
        {
            if (!e.Result)
            {
                _error = ComJobError.TransmissionErr;
                Finish(new ComJobDispatcherFinishedArgs(_error, e.Error));
                // Set after Finish so that a waiting reply or timeout handler is released.
                _eotCompleteEvent.Set();
                return;
            }

            _packetCount--;
            // Counts the size of the packet whose Eot this is; only one packet is in flight at a
            // time.
            BytesTransmitted += _currentPacketSize;

            if (_packetCount <= 0)
            {
                // all packets transmitted

                // The event is set only after the current job has been read, because the reply
                // handler that it releases moves on to the next job.
                // A zero timeout means no reply is awaited, so the next job starts right after the
                // last Eot.
                if (_jobList[_currentJobIndex].ResponseToutms == ComJob.ToutNoResponse)
                {
                    // no response expected
                    _eotCompleteEvent.Set();
                    TransmitNextItem();
                    return;
                }
                else if (!_dataReceived)
                {
                    // response is expected -> start tout now, if no data received yet
                    TriggerTout(_jobList[_currentJobIndex].ResponseToutms);
                }

                _eotCompleteEvent.Set();
            }
            else
            {
                // More packets remain for this job, so the next one is sent only after this Eot.
                TransmitNextItem();
            }
        }

        /// <summary>
        /// Each chunk of received data restarts the response timeout instead of ending it.
        /// </summary>
        void HandleComChannelRxData(object sender, EventArgs e)
        {
            _dataReceived = true;
            StopTout();

            byte[] resp = _comChannel.Read();
            BytesReceived += resp.Length;

            // Guards against data arriving before the first job starts or after the index has run
            // past the list.
            if (_currentJobIndex < 0 || _currentJobIndex >= _jobList.Count)
                return;

            if ( _jobList[_currentJobIndex].ResponseToutms != ComJob.ToutNoResponse )
            {
                // will check time out for the following conditions:
                // exepcted response complete for current job
                // not all packets for the job transmitted yet

                _jobList[_currentJobIndex].AddToResponse(resp);
                OnComJobRxData(new ComJobDispatcherArgs(_jobList[_currentJobIndex]));

                if (_jobList[_currentJobIndex].CheckResponseComplete())
                {
                    // Blocks this thread until the last packet's Eot is handled, so the next job
                    // never starts while packets remain.
                    if (_eotCompleteEvent.WaitOne())
                    {
                        // wait for all packets transmitted
                        TransmitNextItem();
                    }
                }
                else
                {
                    TriggerTout(_jobList[_currentJobIndex].ResponseToutms);
                }
            }
        }
        #endregion

        #region Dispose stuff
        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {

            // _disposed is set here, so a second call does nothing and Start afterwards throws
            // ObjectDisposedException.
            if (!_disposed && disposing)
            {
                if (_toutTimer != null)
                    _toutTimer.Dispose();
                _disposed = true;
            }
        }
        #endregion

        #region time out methods
        /// <summary>
        /// Runs on a thread-pool thread, not the channel's thread.
        /// </summary>
        void ToutTimer(Object state)
        {
            System.Threading.Interlocked.Increment(ref _toutRaised);

            StopTout();

            // Waits here so the timeout is not reported while the job's packets are still being
            // sent.
            _eotCompleteEvent.WaitOne(); // don't report TimedOut until major comChannel EOT has been processed.

            ComJobDispatcherArgs tEvent = new ComJobDispatcherArgs(_jobList[_currentJobIndex]);
            OnTimedOut(tEvent);

            // _error was set to ToutErr by OnTimedOut just before this call.
            Finish(new ComJobDispatcherFinishedArgs(_error, ""));
        }

        void StopTout()
        {
            lock (_syncToutTimer)
            {
                _toutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        void TriggerTout(int toutIntervalms)
        {
            lock (_syncToutTimer)
            {
                if (_toutRaised > 0)
                    return;

                _toutTimer.Change(toutIntervalms, Timeout.Infinite);
            }
        }
        #endregion

        #region Events
        // Event naming: EventDelegate = <event name> + EventHandler, OnEvent = On<event name>
        public event EventHandler<ComJobDispatcherFinishedArgs> Finished;
        void OnFinished(ComJobDispatcherFinishedArgs eventArgs)
        {
            EventHandler<ComJobDispatcherFinishedArgs> tHandler = Finished;

            if (tHandler != null)
                tHandler(this, eventArgs);
        }

        public event EventHandler<ComJobDispatcherArgs> TimedOut;
        void OnTimedOut(ComJobDispatcherArgs eventArgs)
        {
            if (eventArgs == null)
                throw new ArgumentNullException("eventArgs");

            // The error is set before handlers run, so they already see ToutErr in Error.
            _error = ComJobError.ToutErr;

            EventHandler<ComJobDispatcherArgs> tHandler = TimedOut;

            if (tHandler != null)
                tHandler(this, eventArgs);
        }

        public event EventHandler<ComJobDispatcherArgs> ComJobFinished;
        void OnComJobFinished(ComJobDispatcherArgs eventArgs)
        {
            if (eventArgs == null)
                throw new ArgumentNullException("eventArgs");

            EventHandler<ComJobDispatcherArgs> tHandler = ComJobFinished;

            if (tHandler != null)
                tHandler(this, eventArgs);
        }

        public event EventHandler<ComJobDispatcherArgs> ComJobRxData;
        void OnComJobRxData(ComJobDispatcherArgs eventArgs)
        {
            if (eventArgs == null)
                throw new ArgumentNullException("eventArgs");

            EventHandler<ComJobDispatcherArgs> tHandler = ComJobRxData;

            if (tHandler != null)
                tHandler(this, eventArgs);
        }
        #endregion
    }

    /// <summary>
    /// Event args for ComJobDispatcher.Finished event.
    /// </summary>
    public class ComJobDispatcherFinishedArgs : EventArgs
    {
        public ComJobError Result { get; private set; }
        public string Error { get; private set; }

        /// <summary>
        /// The error text must not be null; use an empty string for none.
        /// </summary>
        public ComJobDispatcherFinishedArgs(ComJobError result, string error )
        {
            if (error == null)
                throw new ArgumentNullException("error");

            Result = result;
            Error = error;
        }
    }

    /// <summary>
    /// Event args for ComJobDispatcher.ComJobFinished and ComJobRxData events.
    /// </summary>
    public class ComJobDispatcherArgs : EventArgs
    {
        public ComJob ComJob { get; private set; }

        public ComJobDispatcherArgs(ComJob comJob)
        {
            if (comJob == null)
                throw new ArgumentNullException("comJob");

            ComJob = comJob;
        }
    }

    /// <summary>
    /// Class to wrap a ComJob that received an invalid response or a subsequent error message replied by cmd.
    /// </summary>
    public class ComJobCmdError
    {
        public string Cmd { get; private set; }

        public string ErrMsg{ get; private set; }

        public ComJobCmdError(string cmd, string errMsg)
        {
            if (cmd == null)
                throw new ArgumentNullException("cmd");

            if (errMsg == null)
                throw new ArgumentNullException("errMsg");

            Cmd = cmd;
            ErrMsg = errMsg;
        }
    }
}
