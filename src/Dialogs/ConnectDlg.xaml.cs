using System.Windows;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Modeless window shown while a connection is being established.
    /// </summary>
    public partial class ConnectDlg : Window
    {
        public ConnectDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text shown above the progress bar.
        /// </summary>
        public string Message
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }
    }
}
