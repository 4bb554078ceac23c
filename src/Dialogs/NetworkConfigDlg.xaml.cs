using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TLOEditor.Communication;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog for the network settings of a display, sent by UDP broadcast or over TCP. It closes
    /// with true once the display has confirmed the configuration.
    /// </summary>
    public partial class NetworkConfigDlg : Window
    {
        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public NetworkConfigDlg()
        {
            InitializeComponent();
            ViewModel = new NetworkConfigVM();
            DataContext = ViewModel;
            ViewModel.UdpNetConfigFinished += UdpNetConfigFinishedEventHandler;
            ViewModel.TcpNetConfigFinished += TcpNetConfigFinishedEventHandler;
            Loaded += (s, e) => ValidatePasswords();
        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        public NetworkConfigVM ViewModel
        { get; private set; }
        #endregion Properties

        #region Private Functions

        //--------------------------------------------------------------------------------
        private void HandleOkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(ViewModel.HasError || ViewModel.IsConfigInProgress);
        } // HandleOkCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleOkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog closes when the view model reports the result.
            ViewModel.StartNetConfig();
        } // HandleOkCommandExecuted

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !ViewModel.IsConfigInProgress;
        } // HandleCancelCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        } // HandleCancelCommandExecuted

        //--------------------------------------------------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = ViewModel.IsConfigInProgress;
        }

        //--------------------------------------------------------------------------------
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Setting Password clears ConfirmPassword, so the confirmation is copied after it.
            ViewModel.Password = pwdPassword.Password;
            ViewModel.ConfirmPassword = pwdConfirm.Password;
            ValidatePasswords();
        }

        //--------------------------------------------------------------------------------
        private void ValidatePasswords()
        {
            // A PasswordBox cannot be bound, so the view model is asked directly.
            txtPwdError.Text = ViewModel["ConfirmPassword"] ?? "";
        }

        //--------------------------------------------------------------------------------
        private void UdpNetConfigFinishedEventHandler(object sender, TLOConfigResponseEventArgs e)
        {
            if (e.Success)
            {
                DialogResult = true;
                return;
            }

            MessageBox.Show("The display did not confirm the network configuration.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        //--------------------------------------------------------------------------------
        private void TcpNetConfigFinishedEventHandler(object sender, TLOResponseEventArgs e)
        {
            if (e.Result == TransferResult.Success)
            {
                DialogResult = true;
                return;
            }

            MessageBox.Show("The network configuration failed.\r\n" + e.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion Private Functions
    }
}
