/*
 * Hosts the device search window: the constructor creates a SearchDispVM, makes it the data
 * context and subscribes to its three events, and the Loaded handler starts the first scan with
 * the view model's initial delay. OK and Cancel are routed commands whose CanExecute handlers
 * depend on the scan state: OK stays disabled while a scan runs, and Cancel aborts a running scan
 * before it can close the window. Configuration requests from the view model open either
 * TloParamSettingsDlg or NetworkConfigDlg as owned modal dialogs, and a true result from either
 * starts a new scan with StartScan(5000).
 */
using TLOEditor.Dialogs.ViewModel;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace TLOEditor.Dialogs
{
    /// <summary>
    /// Dialog, for searching available ELA devices
    /// </summary> 
    public partial class SearchDispDlg : Window
    {
        #region Fields

        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.SearchDispDlgRes", typeof(App).Assembly);

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public SearchDispDlg()
        {
            InitializeComponent();
            ViewModel = new SearchDispVM();
            DataContext = ViewModel;

            // The handlers are attached once in the constructor and are not detached here, so the
            // view model's events hold references to this window for as long as the view model
            // lives.
            ViewModel.ConfigNetworkEvent += ConfigNetworkEventHandler;
            ViewModel.ConfigItemNetworkEvent += ConfigItemNetworkEventHandler;
            ViewModel.SelectDispEvent += SelectDispEventHandler;
        }
        #endregion Construction / Destruction

        #region Properties
        //--------------------------------------------------------------------------------
        public SearchDispVM ViewModel
        { get; private set; }
        #endregion Properties

        #region Public Functions

        #endregion Public Functions

        #region Private Functions
        //--------------------------------------------------------------------------------
        private void LoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Scanning starts only after the window has loaded, and the delay comes from the view
            // model rather than from a fixed value.
            ViewModel.StartScan(ViewModel.InitialScanDelay);
        } // LoadedEventHandler

        //--------------------------------------------------------------------------------
        public bool EnableCancelBtn
        {
            get { return true; }
        } // EnableCancelBtn;

        //--------------------------------------------------------------------------------
        private void HandleOkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The OK command is disabled while a scan is running, so the dialog cannot be
            // confirmed until the scan has ended or been aborted.
            e.CanExecute = !ViewModel.IsScanning;
        } // HandleOkCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleOkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        } // HandleOkCommandExecuted

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        } // HandleCancelCommandCanExecute

        //--------------------------------------------------------------------------------
        private void HandleCancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancel has two roles: a press during a scan only aborts the scan and leaves the
            // window open, and a press with no scan running closes the dialog with false.
            if (ViewModel.IsScanning)
            {
                ViewModel.AbortScan();
                return;
            }

            DialogResult = false;
        } // HandleCancelCommandExecuted

        //--------------------------------------------------------------------------------
        private void ConfigNetworkEventHandler(object sender, EventArgs e)
        {
            // Without a selected device there is nothing to configure, so the request is ignored.
            if (ViewModel.SelectedDevice == null)
            {
                return;
            }

            // The non-network branch requires the device to be SerialDeviceData, because the cast
            // below fails for any other DeviceData type.
            if (!(ViewModel.SelectedDevice.DeviceData is NetworkDeviceData))
            {
                // The parameter dialog takes the alias and the COM port of the listed device, as
                // found by the scan.
                bool? result = new TloParamSettingsDlg
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ViewModel = { Alias = ViewModel.SelectedDevice.DeviceData.Alias, ComPort = ((SerialDeviceData)ViewModel.SelectedDevice.DeviceData).ScanData.ComPort }
                }.ShowDialog();

                // ShowDialog returns a nullable bool, and only an explicit true starts a rescan;
                // false and null leave the current list unchanged.
                if (result == true)
                {
                    ViewModel.StartScan(5000);
                }

                return;
            }

            // Network devices open NetworkConfigDlg in broadcast mode, and the dialog receives the
            // scan data with which the device was found.
            bool? netResult = new NetworkConfigDlg
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ViewModel = { ConfigMode = NetworkConfigVM.CONFIG_MODE.BROADCAST, DeviceData = ((NetworkDeviceData)ViewModel.SelectedDevice.DeviceData).ScanData }
            }.ShowDialog();

            if (netResult == true)
            {
                ViewModel.StartScan(5000);
            }

        } // ConfigNetworkEventHandler

        //--------------------------------------------------------------------------------
        private void ConfigItemNetworkEventHandler(object sender, DeviceDataEventArgs e)
        {
            // This follows the same branching as ConfigNetworkEventHandler, but the device comes
            // from the event arguments instead of the current selection, so there is no check for
            // a missing selection.
            if (!(e.DeviceItem is NetworkDeviceData))
            {
                bool? result = new TloParamSettingsDlg
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ViewModel = { Alias = e.DeviceItem.Alias, ComPort = ((SerialDeviceData)e.DeviceItem).ScanData.ComPort }
                }.ShowDialog();

                if (result == true)
                {
                    ViewModel.StartScan(5000);
                }

                return;
            }

            bool? netResult = new NetworkConfigDlg
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ViewModel = { ConfigMode = NetworkConfigVM.CONFIG_MODE.BROADCAST, DeviceData = ((NetworkDeviceData)e.DeviceItem).ScanData }
            }.ShowDialog();

            if (netResult == true)
            {
                ViewModel.StartScan(5000);
            }

        } // ConfigItemNetworkEventHandler

        //--------------------------------------------------------------------------------
        private void ConfigItem_Click(object sender, RoutedEventArgs e)
        {

        } // ConfigItem_Click

        //--------------------------------------------------------------------------------
        private void SelectDispEventHandler(object sender, EventArgs e)
        {
            // The dialog closes with true, the same outcome as the OK command, but
            // HandleOkCommandCanExecute's scan-state check does not apply on this path.
            DialogResult = true;
        } // SelectDispEventHandler

        #endregion Private Functions

    }
}
