/*
 * Modal progress window for a data exchange. The caller sets ProgressMax and ProgressVal,
 * subscribes to Abort and ends the dialog with CloseDlg. A negative or NaN maximum switches the
 * bar to indeterminate mode, and value updates are ignored in that mode. Abort is raised when the
 * abort button is clicked and also when the window closes without a true DialogResult, so closing
 * the window any other way counts as an abort.
 */
using System;
using System.Windows;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog, that will be used during DataExchange with TLOs/BLOs to execute actions
    /// FMS/TlogfileEmulation. 
    /// It will display an progress bar and depending on the state it can be aborted.
    /// </summary>
    public partial class TxDataDlg : Window
    {

        public double ProgressMax
        {
            set
            {
                // The test is written as !(value >= 0) so that NaN also selects indeterminate
                // mode; for example, -1 or NaN keep the previous Maximum and show a running bar.
                if (!(value >= 0))
                {
                    progressBar.IsIndeterminate = true;
                    return;
                }

                progressBar.Maximum = value;
                progressBar.IsIndeterminate = false;
            }
        } // ProgressMax

        public double ProgressVal
        {
            set
            {
                // Values are dropped while the bar is indeterminate, so ProgressMax must be set to
                // a non-negative number before progress values have any effect.
                if (!progressBar.IsIndeterminate)
                {
                    progressBar.Value = value;
                }
            }
        } // ProgressVal

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Cleanup Method, will be called when dialog has finished !
        /// </summary>
        public void CloseDlg()
        {
            // WPF throws if DialogResult is set after the window has closed; the _closed check
            // makes a call to CloseDlg after closing do nothing.
            if (_closed == false)
            {
                DialogResult = true;
            }

        } // CloseDlg;
        #endregion Ctor / Dtor
        //--------------------------------------------------------------------------------
        public TxDataDlg()
        {
            InitializeComponent();
        }
        #region Properties

        #endregion Properties

        #region Events Sub / Pub
        //---------------------------------------
        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            OnAbort();
        }

        //---------------------------------------
        private void Window_Closed(object sender, EventArgs e)
        {
            // The flag is set first so that later CloseDlg calls are ignored, and a true result
            // from CloseDlg suppresses the Abort event below.
            _closed = true;
            if (DialogResult != true)
            {
                OnAbort();
            }
        }

        //---------------------------------------
        public event EventHandler<EventArgs> Abort;
        private void OnAbort()
        {
            // Copying the delegate to a local before the null check keeps a handler that is
            // removed between the check and the call from causing a null invocation.
            EventHandler<EventArgs> handler = Abort;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        } // OnAbort()

        #endregion Events Sub / Pub

        #region Public Functions
        #endregion Public Functions

        #region Private Functions
        //---------------------------------------
        private bool _closed;

        #endregion Private Functions

    }
}
