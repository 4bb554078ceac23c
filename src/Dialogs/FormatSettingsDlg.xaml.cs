/*
 * Creates a FormatSettingsVM as the binding source for the scroll and flash speed fields and
 * closes through routed OK and Cancel commands. OK is offered only while the view model reports no
 * error, and ViewModel stays readable after the dialog closes.
 */
using System.Windows;
using System.Windows.Input;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog for the text format: scroll speed and flash speed.
    /// </summary>
    public partial class FormatSettingsDlg : Window
    {
        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public FormatSettingsDlg()
        {
            // InitializeComponent builds the XAML elements first; the view model is then set as
            // DataContext so the bindings attach to it.
            InitializeComponent();
            ViewModel = new FormatSettingsVM();
            DataContext = ViewModel;
        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        public FormatSettingsVM ViewModel
        { get; private set; }
        #endregion Properties

        #region Private Functions

        //--------------------------------------------------------------------------------
        private void HandleOkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requeried by WPF, so OK is enabled again as soon as HasError clears.
            e.CanExecute = !ViewModel.HasError;
        } // HandleOkCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleOkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // DialogResult true closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        } // HandleOkCommandExecuted

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes with false and leaves the view model's values as they are.
            DialogResult = false;
        } // HandleCancelCommandExecuted

        #endregion Private Functions
    }
}
