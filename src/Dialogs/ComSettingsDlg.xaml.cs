/*
 * Creates its own ComSettingsVM as the binding source and closes through routed OK and Cancel
 * commands whose handlers live here. OK stays disabled while the view model reports an error, and
 * the view model remains reachable through ViewModel after the dialog closes.
 */
using System.Windows;
using System.Windows.Input;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog to choose the connection: the scanned device, a COM port or an IP address.
    /// </summary>
    public partial class ComSettingsDlg : Window
    {
        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public ComSettingsDlg()
        {
            // The view model is created after InitializeComponent and then set as DataContext, so
            // the XAML bindings resolve against it.
            InitializeComponent();
            ViewModel = new ComSettingsVM();
            DataContext = ViewModel;
        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        public ComSettingsVM ViewModel
        { get; private set; }
        #endregion Properties

        #region Private Functions

        //--------------------------------------------------------------------------------
        private void HandleOkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF asks this again on each command requery, so OK becomes enabled as soon as
            // HasError turns false.
            e.CanExecute = !ViewModel.HasError;
        } // HandleOkCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleOkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog shown with ShowDialog and makes that
            // call return true.
            DialogResult = true;
        } // HandleOkCommandExecuted

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancel closes with false; nothing in the view model is reset here.
            DialogResult = false;
        } // HandleCancelCommandExecuted

        #endregion Private Functions
    }
}
