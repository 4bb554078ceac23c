/*
 * Runs connections and transfers for the UI: it wraps the assigned IComChannel in a single
 * ComJobDispatcher, connects on a worker thread, and lends that dispatcher to each IComProtocolEx
 * it transmits. As a DispatcherObject it belongs to the thread that created it, and handlers that
 * may run on channel or worker threads re-post themselves to that thread before touching dialogs,
 * timers or events. A connect shows a modeless dialog and starts ConnectSync in the background one
 * timer tick later. A transfer shows a modal progress dialog, refreshed by a half-second timer,
 * until the protocol's Finished event closes it and reports the result.
 */
using System;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using TLOEditor.Dialogs;

namespace TLOEditor.Communication
{
    class CommunicationHandler : DispatcherObject, IComHandler
    {
        #region Private members
        /// <summary>
        /// The only dispatcher; the ComChannel setter replaces it together with its channel, and
        /// every protocol passed to Transmit shares it.
        /// </summary>
        ComJobDispatcher _comJobDispatcher;

        IComProtocolEx _activeComProtocol;
        /// <summary>
        /// Set by HandleComFinished on the UI thread; Transmit checks it right after Start to skip
        /// the dialog when the transfer already ended synchronously.
        /// </summary>
        bool _comFinished;

        static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.CommunicationHandlerRes", typeof(App).Assembly);

        DispatcherTimer _timerProgress = new DispatcherTimer();
        DispatcherTimer _timerConnect = new DispatcherTimer();

        ConnectDlg _connectDlg;
        TxDataDlg _txDlg;
        #endregion

        #region construction
        public CommunicationHandler()
        {
            _timerProgress.Interval = TimeSpan.FromSeconds(0.5);
            _timerProgress.Tick += TimerProgress_Tick;

            _timerConnect.Interval = TimeSpan.FromSeconds(1);
            _timerConnect.Tick += TimerConnect_Tick;

        }
        #endregion

        #region IComHandler members
        /// <summary>
        /// connect to station, showing the connect dialog
        /// </summary>
        public void Connect()
        {
            ConnectAsync(true);
        }

        /// <summary>
        /// disconnect from station
        /// </summary>
        /// <exception cref="System.InvalidOperationException">No communication channel set</exception>
        public void Disconnect()
        {
            if (_comJobDispatcher == null)
                throw new InvalidOperationException("ComChannel not set");

            _comJobDispatcher.ComChannel.Disconnect();

            OnConnectionStateChanged();
        }

        /// <summary>
        /// Transmit communication protocol on communication channel
        /// </summary>
        /// <param name="comProtocol">communication protocol to transmit</param>
        /// <param name="packetSize">transmission packet size</param>
        /// <param name="txDlg">show progress dialog</param>
        public void Transmit(IComProtocolEx comProtocol, int packetSize, bool txDlg = true)
        {
            if (comProtocol == null)
                throw new ArgumentNullException("comProtocol");

            _comFinished = false;
            _activeComProtocol = comProtocol;

            comProtocol.PacketSize = packetSize;
            // The current dispatcher is handed over as the single channel; if ComChannel was never
            // set the array holds null and SetComChannels throws ArgumentNullException.
            comProtocol.SetComChannels(new ComJobDispatcher[] { _comJobDispatcher });
            // Subscribed before Start because ComProtocolExBase throws when Finished has no
            // listener, and the finish can happen inside Start itself.
            comProtocol.Finished += HandleComProtocolFinished;

            comProtocol.Start();

            // If the protocol finished on this thread inside Start, HandleComFinished has already
            // run and no dialog is needed; if it finished on another thread, the posted
            // HandleComFinished waits in the dispatcher queue and closes the dialog once it is
            // shown.
            if (!_comFinished)
            {
                // transmission has not already been finished...

                if (_txDlg != null)
                    throw new InvalidOperationException("TxDlg always shown");

                if (comProtocol.ProgressAvailable)
                {
                    if (txDlg)
                    {
                        _timerProgress.Start();

                        int bytes = 0;

                        // Example: a Write of 3200 bytes sets the maximum to 3200, a Read
                        // reporting BytesToReceive of -1 uses int.MaxValue, and any other mode
                        // leaves 0.
                        if (comProtocol.TransferMode == TransferMode.Write)
                            bytes = comProtocol.BytesToTransmit;
                        else if (comProtocol.TransferMode == TransferMode.Read)
                            bytes = (comProtocol.BytesToReceive < 0) ? int.MaxValue : comProtocol.BytesToReceive;

                        // ShowDialog blocks Transmit here and runs a nested message loop, in which
                        // the progress timer ticks and the posted HandleComFinished closes the
                        // dialog; only then does Transmit return.
                        ShowTxDlg(bytes);
                    }
                }
                else
                {
                    // progress is unknown, i.e. progress bar with IsIndeterminate == true
                    if (txDlg)
                        ShowTxDlg(-1);
                }
            }
        }

        /// <summary>
        /// Valid IComChannel Interface set through this Property determines the Connect and Transmit
        /// target of the concrete implementation.
        /// </summary>
        public IComChannel ComChannel
        {
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                // The old channel is disconnected, unsubscribed and disposed together with its
                // dispatcher before the new one is wrapped, so it raises no further events here.
                if (_comJobDispatcher != null)
                    CleanUpComChannel(_comJobDispatcher);

                _comJobDispatcher = new ComJobDispatcher(value);
                _comJobDispatcher.ComChannel.ClosedByRemoteStation += HandleClosedByRemoteStation;

                OnConnectionStateChanged();
            }
        }

        /// <summary>
        /// Use only to test station for Disconnect detection.
        /// Is set asynchronously when calling ConnectAsync.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (_comJobDispatcher == null)
                    throw new InvalidOperationException("ComChannel not set");

                return _comJobDispatcher.ComChannel.IsConnected;
            }
        }

        /// <summary>
        /// Error info when connect failed.
        /// </summary>
        public string ConnectError { get; private set; }

        /// <summary>
        /// synchronous (blocking) connect
        /// </summary>
        /// <returns>true on success</returns>
        /// <exception cref="System.InvalidOperationException">No communication channel set</exception>
        public bool ConnectSync()
        {
            if (_comJobDispatcher == null)
                throw new InvalidOperationException("ComChannel not set");

            // An already open connection counts as success without a new Connect call, but
            // listeners still get a state change.
            if (IsConnected)
            {
                OnConnectionStateChanged();
                return true;
            }
            else
            {
                // Blocks until the channel connects or fails; when started through ConnectAsync
                // this runs on a worker thread.
                bool connectOk = _comJobDispatcher.ComChannel.Connect();

                // Cleared on success so a message from an earlier failed attempt is not shown
                // again.
                ConnectError = (connectOk) ? "" : _comJobDispatcher.ComChannel.ConnectError;

                OnConnectionStateChanged();

                return connectOk;
            }
        }

        /// <summary>
        /// asynchronous connect. the connect attempt is started by a timer and runs on a worker thread.
        /// see also: OnConnectAsyncCompleted, ConnectionStateChanged
        /// </summary>
        /// <param name="enableConnectDlg">show progress dialog</param>
        public void ConnectAsync(bool enableConnectDlg)
        {
            if (enableConnectDlg)
            {
                // While the connect dialog is open, a second dialog-driven connect only shows a
                // message and starts no timer.
                if (_connectDlg != null)
                {
                    MessageBox.Show(_res.GetString("msgErrConnectionInProgress"), App.Resx.GetString("appName") , MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                ShowConnectDlg();
            }

            // The attempt itself starts at the next tick, one second later on the UI thread, after
            // the modeless dialog has been shown.
            _timerConnect.Start();
        }

        /// <summary>
        /// event raised whenever connected or disconnected
        /// </summary>
        public event EventHandler<EventArgs> ConnectionStateChanged;
        protected virtual void OnConnectionStateChanged()
        {
            // ConnectSync runs on a worker thread for the asynchronous connect; the listeners are
            // UI code, so the event is raised on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(OnConnectionStateChanged));
                return;
            }

            EventHandler<EventArgs> handler = ConnectionStateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// event raised whenever asynchronous connect attempt is completed;
        /// by check connection state it can be determined, if the asychronous
        /// connect attempt was successful.
        /// </summary>
        public event EventHandler<EventArgs> ConnectAsyncCompleted;
        protected virtual void OnConnectAsyncCompleted()
        {
            // Raised on the thread that ran the connect, not marshalled to the UI thread, so
            // listeners must dispatch before touching the UI.
            EventHandler<EventArgs> handler = ConnectAsyncCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// event raised whenever communication protocol completed its job.
        /// </summary>
        public event EventHandler<TransmissionCompletedEventArgs> TransmissionCompleted;
        protected virtual void OnTransmissionCompleted(IComProtocolEx comProtocol)
        {
            TransmissionCompletedEventArgs args = new TransmissionCompletedEventArgs(comProtocol);

            EventHandler<TransmissionCompletedEventArgs> handler = TransmissionCompleted;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        #region private methods
        void HandleClosedByRemoteStation(object sender, ComChannelClosedEventArgs e)
        {
            if ( !Dispatcher.CheckAccess() )
            {
                // called on a different thread,
                // so invoke 'HandleClosedByRemoteStation' on the main thread
                Action< object, ComChannelClosedEventArgs> method = HandleClosedByRemoteStation;
                Dispatcher.BeginInvoke(method, new object[]{ sender, e } );
                return;
            }

            OnConnectionStateChanged();
        }

        void HandleComProtocolFinished(object sender, ComResultEventArgs e)
        {
            IComProtocolEx comProtocol = (IComProtocolEx)sender;
            // Unsubscribing on every finish keeps a protocol object that is reused for a later
            // Transmit from reporting twice.
            comProtocol.Finished -= HandleComProtocolFinished;

            HandleComFinished(comProtocol, e);
        }

        void CleanUpComChannel(ComJobDispatcher comJobDispatcher)
        {
            IComChannel comChannel = comJobDispatcher.ComChannel;

            // The channel is disposed only when its implementation supports IDisposable; the
            // dispatcher is disposed in every case, which releases its timeout timer.
            IDisposable resource = comJobDispatcher.ComChannel as IDisposable;

            comChannel.Disconnect();
            comChannel.ClosedByRemoteStation -= HandleClosedByRemoteStation;

            if (resource != null)
                resource.Dispose();

            comJobDispatcher.Dispose();
        }

        void ConnectAsyncDone(IAsyncResult ar)
        {
            // Runs on the worker thread as the completion callback; the delegate arrives as state
            // so EndInvoke can collect ConnectSync's result or rethrow its exception.
            Func<bool> dlgt = (Func<bool>)ar.AsyncState;

            try
            {
                bool success = dlgt.EndInvoke(ar);
                CloseConnectDlg();

                // A failed connect shows its message through the UI thread; ConnectAsyncCompleted
                // is raised whether or not the connect worked, and listeners check IsConnected.
                if (!success)
                    ShowConnectError();

                OnConnectAsyncCompleted();
            }
            catch (Exception ex)
            {
                // The connect dialog is closed, and the error goes to the UI thread with its stack,
                // where the application's handler for unhandled errors shows it.
                CloseConnectDlg();
                Dispatcher.BeginInvoke(new Action(ExceptionDispatchInfo.Capture(ex).Throw));
            }
        }

        void ShowConnectError()
        {
            // this method may be executed on the worker thread of the asynchronous connect;
            // the message box must be shown on the main thread.
            if ( !Dispatcher.CheckAccess() )
            {
                Action method = ShowConnectError;
                Dispatcher.BeginInvoke(method);
                return;
            }

            // The message is the localized prefix followed by the channel's ConnectError on the
            // next line.
            StringBuilder m = new StringBuilder(_res.GetString("msgErrConnection"));
            m.AppendLine();
            m.Append(_comJobDispatcher.ComChannel.ConnectError);

            MessageBox.Show(m.ToString(),
                            App.Resx.GetString("appName")
                          , MessageBoxButton.OK
                          , MessageBoxImage.Error );
        }

        void HandleComFinished(IComProtocolEx comProtocol, ComResultEventArgs e)
        {
            if (!Dispatcher.CheckAccess() )
            {
                // decouple..., always called from worker thread
                Action<IComProtocolEx, ComResultEventArgs> method = HandleComFinished;
                // Queued at Normal priority; while Transmit is blocked in ShowDialog, this runs
                // inside the dialog's nested loop and ends it.
                Dispatcher.BeginInvoke(method, DispatcherPriority.Normal, comProtocol, e);
                return;
            }

            // Marked first so that Transmit, if it is still just past Start on this thread, skips
            // its dialog.
            _comFinished = true;

            _timerProgress.Stop();

            if (_txDlg != null)
                CloseTxDlg();

            ProcessComResult(comProtocol, e);

            OnTransmissionCompleted(comProtocol);
        }

        void ProcessComResult(IComProtocolEx comProtocol, ComResultEventArgs e)
        {
            TransferResult result = comProtocol.Result;
            string additionalError = "";
            // Channel text is added on its own line only for a failed result with non-empty text;
            // a ComProtocolExBase failure carries at least its CRLF separator, so the line is
            // added there.
            if (!e.Result  &&  e.Error != "")
                additionalError = "\r\n" + e.Error;

            // Success and any result not listed below show no message box.
            if (result == TransferResult.RxInvalidData)
            {
                MessageBox.Show(_res.GetString("msgErrInvalidData") + additionalError, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (result == TransferResult.TxAckErr)
            {
                MessageBox.Show(_res.GetString("msgErrRxDataAckErr") + additionalError, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (result == TransferResult.ToutErr)
            {
                MessageBox.Show(_res.GetString("msgErrRxTout") + additionalError, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (result == TransferResult.TransmissionErr)
            {
                // Transmission errors also name the channel in use, taken from the protocol's
                // active dispatcher.
                string text = comProtocol.ActiveComChannel.ComChannel.Description + "\r\n" + _res.GetString("msgErrTransmissionErr") + additionalError;
                MessageBox.Show( text, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (result == TransferResult.IntAborted)
            {
                MessageBox.Show(_res.GetString("msgErrInternalProtocolErr") + additionalError, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (result == TransferResult.ExtAborted)
            {
                MessageBox.Show(_res.GetString("msgErrTransmissionAborted") + additionalError, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region ConnectDlg management
        void ShowConnectDlg()
        {
            _connectDlg = new ConnectDlg();
            // Shown modeless, so the UI keeps running while the worker thread connects;
            // CloseConnectDlg clears the field that blocks a second ConnectAsync.
            _connectDlg.Owner = System.Windows.Application.Current.MainWindow;
            _connectDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _connectDlg.Message = string.Format(_res.GetString("msgTryConnect"), _comJobDispatcher.ComChannel.Description);
            _connectDlg.Topmost = true;
            _connectDlg.Show();
        }

        void CloseConnectDlg()
        {
            // May be called from the connect worker thread; the close is then posted to the UI
            // thread, and the field is cleared only there.
            if (Dispatcher.CheckAccess())
            {
                if (_connectDlg != null)
                {
                    _connectDlg.Close();
                    _connectDlg = null;
                }
            }
            else
            {
                Action method = CloseConnectDlg;
                Dispatcher.BeginInvoke(method);
            }
        }
        #endregion

        #region TxDlg management
        void ShowTxDlg(int progressMaxBytes)
        {
           _txDlg = new TxDataDlg();

            _txDlg.Owner = System.Windows.Application.Current.MainWindow;
            _txDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _txDlg.Abort += HandleTxDlgAbort;
            _txDlg.ProgressMax = progressMaxBytes;

            // show it
            _txDlg.ShowDialog();
        }

        void CloseTxDlg()
        {
            if (_txDlg != null)
            {
                _txDlg.CloseDlg();
                _txDlg.Abort -= HandleTxDlgAbort;
                _txDlg = null;
            }
        }

        void HandleTxDlgAbort(object sender, EventArgs e)
        {
            // Abort only sets a flag in the dispatcher, which stops at the next packet or job
            // boundary and raises Finished with AbortedErr, mapped to ExtAborted.
            _activeComProtocol.Abort();
        }
        #endregion
        #endregion

        #region timer methods
        void TimerProgress_Tick(object sender, EventArgs e)
        {
            // Runs every half second while the transfer is active; Write shows bytes sent, any
            // other mode bytes received, against the same maxima Transmit used.
            int bytes = (_activeComProtocol.TransferMode == TransferMode.Write) ? _activeComProtocol.BytesTransmitted : _activeComProtocol.BytesReceived;

            int maxBytes = 0;
            if (_activeComProtocol.TransferMode == TransferMode.Write)
                maxBytes = _activeComProtocol.BytesToTransmit;
            else if (_activeComProtocol.TransferMode == TransferMode.Read)
                maxBytes = (_activeComProtocol.BytesToReceive < 0) ? int.MaxValue : _activeComProtocol.BytesToReceive;

            if (_txDlg != null)
            {
                _txDlg.ProgressMax = maxBytes;
                _txDlg.ProgressVal = bytes;
            }
        }

        void TimerConnect_Tick(object sender, EventArgs e)
        {
            // Stopped first so each ConnectAsync produces a single connect attempt.
            _timerConnect.Stop();

            Func<bool> dlgt = ConnectSync;

            // ConnectSync runs on a thread-pool thread through the delegate's BeginInvoke, with
            // the delegate itself as state for ConnectAsyncDone.
            dlgt.BeginInvoke(ConnectAsyncDone, dlgt);
        }
        #endregion
    }
}
