/*
 * Main window that builds the main view model and wires it to the command handlers, the
 * communication handler and the settings dialogs. Each dialog handler copies current values from
 * the view model into the dialog, shows it modally, and writes the results back only when the
 * dialog returns true. Most handlers then run ReadDeviceSettings. Scanning and connection changes
 * first ask the view model's Proceeding, so an unfinished edit can stop them. The test methods
 * build read and write protocol requests for TLO parameters and properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TLOEditor.CmdHandler;
using TLOEditor.Commands;
using TLOEditor.Communication;
using TLOEditor.Components.TLOData;
using TLOEditor.Dialogs;
using TLOEditor.Dialogs.ViewModel;
using TLOEditor.Properties;
using TLOEditor.ViewModel;
using System.Xml;
using System.Text;
using System.Windows.Markup;

namespace TLOEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Central view model, used as DataContext and shared with both command handlers, which
        /// receive it during construction.
        /// </summary>
        MainWndVM _mainWndVM;
        ComCmdHandler _comCmdHandler;
        TextFileCmdHandler _textFileCmdHandler;
        /// <summary>
        /// Created with the window, before the constructor body runs, so InitCommandHandler can
        /// hand it to ComCmdHandler.
        /// </summary>
        CommunicationHandler _comHandler = new CommunicationHandler();
        /// <summary>
        /// Strings for this window, such as msgNoDisplaySelected, come from the MainWindowRes
        /// resources.
        /// </summary>
        static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.MainWindowRes", typeof(TLOEditor.App).Assembly);

        public MainWindow()
        {
            // InitMainWndVM must run before InitCommandHandler and the text file handler, because
            // both store _mainWndVM and would otherwise receive null.
            InitializeComponent();

            // Create view model
            InitMainWndVM();

            // init command handler
            InitCommandHandler();

            // init communication handler
            InitCommunicationHandler();

            // Init text file commands 
            _textFileCmdHandler = new TextFileCmdHandler();
            _textFileCmdHandler.AddCommandBindings(this);
            // The view model is also the text information handler for text file commands.
            _textFileCmdHandler.TextInfoHandler = _mainWndVM;
        }

        #region init methods
        private void InitMainWndVM()
        {
            _mainWndVM = new MainWndVM();
            // Command bindings go on this window, so routed commands raised inside it reach the
            // view model.
            _mainWndVM.AddCommandbindings(this);
            _mainWndVM.AppTitle = App.Resx.GetString("appTitle");
            _mainWndVM.ScanEvent += new EventHandler<EventArgs>(ScanEventHandler);
            _mainWndVM.ComSettingsEvent += new EventHandler<EventArgs>(ComSettingsEventHandler);
            _mainWndVM.NetDispConfigEvent += new EventHandler<EventArgs>(NetDispConfigEventHandler);
            _mainWndVM.SerialDispConfigEvent += new EventHandler<EventArgs>(SerialDispConfigEventHandler);
            _mainWndVM.TextFormatSettingsEvent += new EventHandler<EventArgs>(TextFormatSettingsEventHandler);
            // Setting DataContext last means the bindings see a view model whose title and event
            // handlers are already in place.
            this.DataContext = _mainWndVM;
        }

        private void InitCommandHandler()
        {
            _comCmdHandler = new ComCmdHandler();
            _comCmdHandler.AddCommandBindings(this);
            _comCmdHandler.MainViewModel = _mainWndVM;
            _comCmdHandler.ComHandler = _comHandler;
            // ComCmdHandler receives the same view model and communication handler that this
            // window keeps.
            _comCmdHandler.CommunicationCompleted += HandleCommunicatonCompleted;
        }

        private void InitCommunicationHandler()
        {
            _comHandler.ConnectionStateChanged += HandleConnectionStateChanged;
        }
        #endregion init methods

        #region GUI event handlers
        private void WindowLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Restoring the normal state and activating the window brings it to the front before
            // the splash is closed.
            this.WindowState = System.Windows.WindowState.Normal;
            this.Activate();

            // The close is posted to the splash thread's dispatcher, so this call returns without
            // waiting for the splash window to go.
            DisplayEditor.SplashScreen.SplashScreenManager.CloseSplashScreen();
            
            if (Settings.Default.InitialScan)
            {
                // initially start scan when enabled
                ThreadPool.QueueUserWorkItem((s) =>
                {
                    Action action = delegate()
                    {
                        // Zero means the search dialog starts scanning with no delay.
                        this.ScanDisplays(0);
                    };

                    // The worker thread dispatches back to the UI thread, so the scan dialog opens
                    // after Loaded has returned; Invoke is synchronous, so that pool thread waits
                    // until the dialog closes.
                    Application.Current.Dispatcher.Invoke(action, null);
                });
            }
        }

        private void WindowActivatedEventHandler(object sender, EventArgs e)
        {
        }

        private void WindowClosingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Proceeding returning false cancels the close; the layout is saved only when the
            // window really closes.
            e.Cancel = !_mainWndVM.Proceeding();
            if (!e.Cancel)
            {
                _mainWndVM.SaveLayout();
            }
        }

        private void ScanEventHandler(object sender, EventArgs e)
        {
            // A scan started from the view model starts without delay.
            ScanDisplays(0);
        }

        // Handle communication settings event
        private void ComSettingsEventHandler(object sender, EventArgs e)
        {
            // When Proceeding returns false, the dialog is not opened.
            if (!_mainWndVM.Proceeding())
            {
                return;
            }

            ComSettingsDlg dlg = new ComSettingsDlg();
            dlg.Owner = App.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ScannedDevice is handed over first, because a null device resets the dialog to its
            // defaults; the manual ComData that follows then wins when it holds a port or address.
            dlg.ViewModel.DeviceData = _mainWndVM.ScannedDevice;
            dlg.ViewModel.ComData = _mainWndVM.ComData;

            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed.
            if ((result == true))
            {
                // Manual settings replace the scanned device; when scanned data stays active, the
                // manual ComData is cleared instead, so only one source remains set.
                if(!dlg.ViewModel.ScannedDataActive)
                {
                    _mainWndVM.ScannedDevice = null;
                    _mainWndVM.ComData = dlg.ViewModel.ComData;
                }
                else
                {
                    _mainWndVM.ComData = null;
                }

                // Reads the device settings again through the newly chosen connection, with null
                // as both parameter and target.
                TLOEditorCommands.ReadDeviceSettings.Execute(null, null);
            }
        }

        private void NetDispConfigEventHandler(object sender, EventArgs e)
        {
            if (!_mainWndVM.Proceeding())
            {
                return;
            }

            NetworkConfigDlg dlg = new NetworkConfigDlg();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog always opens in TCP mode.
            dlg.ViewModel.ConfigMode = NetworkConfigVM.CONFIG_MODE.TCP;

            bool isScannedDefault = false;

            // A scanned network device with scan data takes precedence: its data prefills the
            // dialog, and a later confirm triggers a rescan.
            if (_mainWndVM.ScannedDevice is NetworkDeviceData && ((NetworkDeviceData)_mainWndVM.ScannedDevice).ScanData != null)
            {
                isScannedDefault = true;
                dlg.ViewModel.EnableEthWlanSwitch = true;
                dlg.ViewModel.DeviceData = ((NetworkDeviceData)_mainWndVM.ScannedDevice).ScanData;
                dlg.ViewModel.DeviceToConfigIp = _mainWndVM.DisplayIpAddr;
            }
            else if (!string.IsNullOrEmpty(_mainWndVM.ComData.IpAddr))
            {
                dlg.ViewModel.EnableEthWlanSwitch = true;
                dlg.ViewModel.DeviceToConfigIp = _mainWndVM.DisplayIpAddr;
            }
            else
            {
                // With no scanned network device and no manual IP address, there is nothing to
                // configure and the handler throws.
                throw new InvalidOperationException();
            }

            var result = dlg.ShowDialog();

            if ((result == true))
            {
                // Update scanned settings
                if (isScannedDefault)
                {
                    // The 5000 ms delay gives the display time to save the new network settings
                    // before it is searched for again.
                    ScanDisplays(5000);    // delay scan, because saving can take some time
                }
            }
        }

        private void SerialDispConfigEventHandler(object sender, EventArgs e)
        {
            TloParamSettingsDlg dlg = new TloParamSettingsDlg();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The alias being edited is the Info of the shared TLORoot, and the COM port comes
            // from the current communication settings.
            dlg.ViewModel.Alias = ((App)App.Current).TLOData.Info;
            dlg.ViewModel.ComPort = _mainWndVM.GetCommunicationSettings().ComPort;

            var result = dlg.ShowDialog();

            if ((result == true))
            {
                ((App)App.Current).TLOData.Info = dlg.ViewModel.Alias;
                _mainWndVM.UpdateComDescription();
            }
        }

        private void TextFormatSettingsEventHandler(object sender, EventArgs e)
        {
            FormatSettingsDlg dlg = new FormatSettingsDlg();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog shows scroll speed inverted against 10: a stored value of 3 appears as 7,
            // and picking 7 stores 3 again.
            dlg.ViewModel.ScrollSpeed = 10 - _mainWndVM.TextInfoEx.TextInfo.ScrollSpeed;
            dlg.ViewModel.FlashSpeed = _mainWndVM.TextInfoEx.TextInfo.FlashSpeed;

            var result = dlg.ShowDialog();

            if ((result == true))
            {
                // Uses the same inversion as on open, so reopening without changes shows the same
                // value.
                _mainWndVM.TextInfoEx.TextInfo.ScrollSpeed = 10 - dlg.ViewModel.ScrollSpeed;
                _mainWndVM.TextInfoEx.TextInfo.FlashSpeed = dlg.ViewModel.FlashSpeed;
                // Setting Modified and updating the title mark the text as changed without saving
                // it.
                _mainWndVM.TextInfoEx.Modified = true;
                _mainWndVM.UpdateTitle();
            }
        }

        // Communication events
        private void HandleConnectionStateChanged(object sender, EventArgs e)
        {
        }

        private void HandleCommunicatonCompleted(object sender, EventArgs e)
        {
        }
        #endregion GUI event handlers

        #region private methods

        // Scans connected LAN/WiFi devices
        private void ScanDisplays(int scanDelay)
        {
            // Searching is skipped when Proceeding returns false, for example when an unfinished
            // edit is not released.
            if (!_mainWndVM.Proceeding())
            {
                return;
            }

            SearchDispDlg dlg = new SearchDispDlg();
            dlg.Owner = App.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The delay is passed to the dialog before it opens: 0 from the menu and the initial
            // scan, 5000 after network configuration.
            dlg.ViewModel.InitialScanDelay = scanDelay;

            var result = dlg.ShowDialog();

            if ((result == true))
            {
                if(dlg.ViewModel.SelectedDevice != null)
                {
                    // The test reads the device chosen before this scan, because ScannedDevice is
                    // reassigned only afterwards; only then is the new device's alias copied into
                    // the shared TLORoot.
                    if (_mainWndVM.ScannedDevice is SerialDeviceData)
                    {
                        ((App)App.Current).TLOData.Info = dlg.ViewModel.SelectedDevice.DeviceData.Alias;
                    }

                    _mainWndVM.ScannedDevice = dlg.ViewModel.SelectedDevice.DeviceData;
                    // A chosen device replaces any manual connection data.
                    _mainWndVM.ComData = null;
                }
                else
                {
                    // With nothing selected, the scanned device is dropped only if manual data
                    // holds a COM port or IP address, so there is still a connection to use.
                    if (!string.IsNullOrEmpty(_mainWndVM.ComData.ComPort) || !string.IsNullOrEmpty(_mainWndVM.ComData.IpAddr))
                    {
                        _mainWndVM.ScannedDevice = null;
                    }

                    // The notice appears whenever nothing was selected, whether or not the scanned
                    // device was kept.
                    MessageBox.Show(_res.GetString("msgNoDisplaySelected"), "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Settings are read in both branches, from whichever connection source remains
                // set.
                TLOEditorCommands.ReadDeviceSettings.Execute(null, null);
            }
        }

        private IComProtocolEx ReadParameterTest()
        { 
            // Builds a read request: the three parameter names are sent without values, so the
            // device is asked to supply them.
            TLOParameterProtocol protocol = new TLOParameterProtocol();
            protocol.TransferMode = TransferMode.Read;

            List<NameValuePair> paramList = new List<NameValuePair>();
            NameValuePair test0 = new NameValuePair();
            test0.Name = "Cfg.Usr.Defs.String.Value";
            paramList.Add(test0);

            NameValuePair test1 = new NameValuePair();
            test1.Name = "Cfg.Usr.Defs.Align";
            paramList.Add(test1);

            NameValuePair test2 = new NameValuePair();
            test2.Name = "Cfg.Usr.PageDuration";
            paramList.Add(test2);

            protocol.TLOCommands = paramList;

            return protocol;
        }

        private IComProtocolEx SetParameterTest()
        {
            TLOParameterProtocol protocol = new TLOParameterProtocol();
            // Write request for the same three parameters as ReadParameterTest, each now with a
            // value to set.
            protocol.TransferMode = TransferMode.Write;

            List<NameValuePair> paramList = new List<NameValuePair>();
            NameValuePair test0 = new NameValuePair();
            test0.Name = "Cfg.Usr.Defs.String.Value";
            test0.Value = "go";
            paramList.Add(test0);

            NameValuePair test1 = new NameValuePair();
            test1.Name = "Cfg.Usr.Defs.Align";
            test1.Value = "l";
            paramList.Add(test1);

            NameValuePair test2 = new NameValuePair();
            test2.Name = "Cfg.Usr.PageDuration";
            test2.Value = "13";
            paramList.Add(test2);

            protocol.TLOCommands = paramList;

            return protocol;
        }

        private IComProtocolEx ReadPropertiesTest()
        {
            TLOPropertiesProtocol protocol = new TLOPropertiesProtocol();
            protocol.TransferMode = TransferMode.Read;

            List<NameValuePair> paramList = new List<NameValuePair>();
            // The list is attached before it is filled; it is the same list object, so the Root
            // entry added next is part of the request.
            protocol.TLOProperties = paramList;

            NameValuePair test0 = new NameValuePair();
            test0.Name = "Root";
            paramList.Add(test0);

            return protocol;
        }

        private IComProtocolEx SetPropertiesTest()
        {
            TLORoot tloData = ((App)App.Current).TLOData;
            TLODataConverter tResolver = new TLODataConverter();

            List<NameValuePair> paramList = new List<NameValuePair>();
            NameValuePair test0 = new NameValuePair();
            test0.Name = "Root";
            // One nested text description of the Root object tree, which ToTLORoot converts into
            // the shared TLORoot.
            test0.Value = "Root={Objects={MyText={Value=\"HELLO WORLD\";Align=r;Divider=6;Colors={Fg=0x3F;Bg=0xAB;}PFlag=True;}MyText2={Value=\"HELLO UNIVERSE\";}}}";
            paramList.Add(test0);

            // The converter starts from the app's shared TLORoot and returns the resulting root,
            // which the following steps use.
            tloData = tResolver.ToTLORoot(tloData, paramList);

            TLOLayoutCreator layoutCreator = new TLOLayoutCreator();

            // Objects is first replaced with the elements built from the layout description, then
            // the same value text is applied to them.
            tloData.Objects = layoutCreator.CreateLayoutElementsFromDescription("MyText:s:38:0|MyText2:s:27:1");
            layoutCreator.CreateLayoutElementsFromValue(tloData, paramList[0].Value);

            TLOPropertiesProtocol protocol = new TLOPropertiesProtocol();
            protocol.TransferMode = TransferMode.Write;

            // Names are built with TLODataNameCreator and joined with dots under Objects and
            // MyText, then passed to FromTLORoot.
            List<string> knownTlos = new List<string>();

            TLODataNameCreator nameCreator = new TLODataNameCreator();
            knownTlos.Add(nameCreator.CreateTLOName("Display.Luminosity.Manual"));
            knownTlos.Add(nameCreator.CreateTLOName("Objects") + ".MyText." + nameCreator.CreateTLOName("Value", typeof(TLOText)));
            knownTlos.Add(nameCreator.CreateTLOName("Objects") + ".MyText." + nameCreator.CreateTLOName("Divider", typeof(TLOText)));
            knownTlos.Add(nameCreator.CreateTLOName("Objects") + ".MyText." + nameCreator.CreateTLOName("Colors", typeof(TLOText)));

            knownTlos.Add(nameCreator.CreateTLOName("Objects") + ".MyText");

            TLODataConverter converter = new TLODataConverter();
            List<NameValuePair> nameValuePairs = converter.FromTLORoot(tloData, knownTlos);
            // The pairs produced from the updated root become the properties that are written.
            protocol.TLOProperties = nameValuePairs;

            return protocol;
        }
        #endregion private methods

        #region GUI event handlers
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            // The test button only exports the default Button template and sends nothing to the
            // device.
            SaveDefaultTemplate();
        }

        public static void SaveDefaultTemplate()
        {
            // Looking up the type as the key returns the implicit Button style from the
            // application resources; FindResource throws if it cannot find one.
            object b = Application.Current.FindResource(typeof(Button));

            // Writes defaultTemplate.xml as indented UTF-8 into the user's Personal folder,
            // replacing any file already there; using closes the writer even when saving fails.
            using (XmlTextWriter writer = new XmlTextWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\defaultTemplate.xml", System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                XamlWriter.Save(b, writer);
            }
        }
        #endregion GUI event handlers
    }
}
