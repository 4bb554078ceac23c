using System;
using System.Windows;

namespace TLOEditor.Diagnostics
{
    /// <summary>
    /// Shows an unhandled exception with its message and stack trace; OK closes the window.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public ErrorWindow(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            InitializeComponent();
            txtMessage.Text = exception.Message;
            txtDetails.Text = exception.ToString();
            AppName = "";
        }

        /// <summary>
        /// Name of the application, shown in the title.
        /// </summary>
        public string AppName
        {
            get { return _appName; }
            set
            {
                _appName = value;
                Title = _appName + " - Error";
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private string _appName;
    }
}
