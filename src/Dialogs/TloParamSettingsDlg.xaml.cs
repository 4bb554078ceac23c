/*
 * Hosts the parameter settings window around a TloParamSettingsVM. Pressing OK does not close the
 * window; it calls StartParamSettings, and the window then waits for the view model's
 * ParamSettingsFinished event to report the outcome. While IsConfigInProgress is true, both OK and
 * Cancel are disabled and Window_Closing cancels any attempt to close, so the transfer cannot be
 * interrupted from the window. On success a localized message is shown and the dialog closes with
 * true; on failure the error is shown and the window stays open so the user can try again.
 */
using TLOEditor.Communication;
using TLOEditor.Dialogs.ViewModel;
using System.Resources;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;


namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog for performing changes on general TLO paramters within TLO ELA project
    /// </summary>
    public partial class TloParamSettingsDlg : Window
    {
        #region Fields

        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.TloParamSettingsDlgRes", typeof(App).Assembly);

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public TloParamSettingsDlg()
        {
            InitializeComponent();
            ViewModel = new TloParamSettingsVM();
            DataContext = ViewModel;
            ViewModel.ParamSettingsFinished += ParamSettingsFinishedEventHandler;
        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        public bool EnableCancelBtn
        {
            get { return true; }
        } // EnableCancelBtn;


        //--------------------------------------------------------------------------------
        public TloParamSettingsVM ViewModel
        { get; private set; }
        #endregion Properties

        #region Private Functions
        //--------------------------------------------------------------------------------
        private void HandleOkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK requires both valid input and no running transfer, and WPF reads HasError and
            // IsConfigInProgress again each time it requeries the command.
            e.CanExecute = !(ViewModel.HasError || ViewModel.IsConfigInProgress);
        } // HandleOkCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleOkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.StartParamSettings();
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
            // Setting DialogResult also goes through Closing, so the view model must clear
            // IsConfigInProgress before raising ParamSettingsFinished; otherwise the success path
            // cannot close the window.
            e.Cancel = ViewModel.IsConfigInProgress;
        }

        //--------------------------------------------------------------------------------
        private void ParamSettingsFinishedEventHandler(object sender, TLOResponseEventArgs e)
        {
            if (e.Result == TransferResult.Success)
            {
                MessageBox.Show(_res.GetString("msgConfigSuccess"), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                return;
            }

            // A failure leaves DialogResult unset, so the window stays open, and the error text
            // from the event is added on a new line after the localized message.
            MessageBox.Show(_res.GetString("msgConfigErr") + "\r\n" + e.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        } // ParamSettingsFinishedEventHandler

        #endregion Private Functions

    }
}
