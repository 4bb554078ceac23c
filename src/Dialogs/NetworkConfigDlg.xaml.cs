using System.ComponentModel;
using System.Resources;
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
        #region Fields

        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.NetworkConfigDlgRes", typeof(App).Assembly);

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public NetworkConfigDlg()
        {
            InitializeComponent();
            ViewModel = new NetworkConfigVM();
            ViewModel.UdpNetConfigFinished += UdpNetConfigFinishedEventHandler;
            ViewModel.TcpNetConfigFinished += TcpNetConfigFinishedEventHandler;
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
            // The caller sets the interface values after the constructor, and they raise no
            // change notification, so the bindings start only when the dialog is loaded.
            Loaded += (s, e) =>
            {
                DataContext = ViewModel;
                ValidatePasswords();
            };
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
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Switching the interface clears the passwords in the view model, so the boxes are
            // cleared as well; PasswordChanged then copies the empty values.
            if (e.PropertyName == "WLANSettingsEnabled")
            {
                pwdPassword.Clear();
                pwdConfirm.Clear();
            }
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

            MessageBox.Show(_res.GetString("msgUdpConfigErr"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        //--------------------------------------------------------------------------------
        private void TcpNetConfigFinishedEventHandler(object sender, TLOResponseEventArgs e)
        {
            if (e.Result == TransferResult.Success)
            {
                DialogResult = true;
                return;
            }

            MessageBox.Show(_res.GetString("msgTcpConfigErr") + "\r\n" + e.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion Private Functions
    }
}
