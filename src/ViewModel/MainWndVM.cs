/*
 * Holds the state behind the main window: the edited text with its flags and modified mark, the
 * title derived from them, the connection target and the saved layout. Every edit through Text,
 * TextFlashing or TextScrolling goes through TextChanged, which sets Modified and rebuilds the
 * title; Proceeding later uses that flag to offer a save. The target has two persisted sources, a
 * manual ComData and a scanned device, and the constructor, GetCommunicationSettings and
 * UpdateComDescription decide which one applies. Toolbar commands only raise events, and
 * AddCommandbindings sets the element that Proceeding routes the save command to.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Input;

using TLOEditor.CmdHandler;
using TLOEditor.Commands;
using TLOEditor.Components.Storage;
using TLOEditor.Diagnostics;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.ViewModel
{
    /// <summary>
    /// View model of the main window: the edited text, the window title, the connection target and
    /// the commands of the toolbar.
    /// </summary>
    public class MainWndVM : ViewModelBase, ITextInfo, ITextEdit
    {
        #region Fields

        /// <summary>
        /// Source of the msgUnknown and msgSaveChanges strings used for the title and the save
        /// question.
        /// </summary>
        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.MainWindowRes", typeof(App).Assembly);

        /// <summary>
        /// Never null: the TextInfoEx setter rejects null, and every text property reads through
        /// this object.
        /// </summary>
        private TextInfoEx _textInfoEx = new TextInfoEx();
        private string _appTitle = "";
        /// <summary>
        /// Stays empty until UpdateTitle first runs, which happens only when AppTitle, TextInfoEx
        /// or an edit is set; the constructor does not call it.
        /// </summary>
        private string _title = "";
        private string _comDescription = "";
        private bool _deviceAvailable;

        /// <summary>
        /// Replaced by the loaded value in the constructor and by the ComData setter; both replace
        /// null with an empty ComData, so this is never null.
        /// </summary>
        private ComData _comData = new ComData();
        /// <summary>
        /// Null when no device was chosen, and also at start when a manual port or address was
        /// loaded.
        /// </summary>
        private DeviceData _scannedDevice;
        /// <summary>
        /// These two stores persist the manual data and the chosen device between runs.
        /// </summary>
        private ComDataStorage _comDataStorage = new ComDataStorage();
        private ScannedDeviceStorage _scannedDeviceStorage = new ScannedDeviceStorage();

        /// <summary>
        /// Back the Zoom and window bound properties; SaveLayout writes both.
        /// </summary>
        private LayoutSettings _layoutSettings = new LayoutSettings();
        private WndBoundSettings _wndBoundSettings = new WndBoundSettings();

        /// <summary>
        /// Set by AddCommandbindings; Proceeding executes SaveText on this element.
        /// </summary>
        private IInputElement _commandTarget;

        /// <summary>
        /// Each command is created on its first get and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        private ICommand _scanCmd;
        private ICommand _comSettingsCmd;
        private ICommand _netDispConfigCmd;
        private ICommand _serialDispConfigCmd;
        private ICommand _textFormatSettingsCmd;

        #endregion

        #region Construction

        /// <summary>
        /// Loads the connection target of the last run. A manual port or address wins over the
        /// stored device, so exactly one source is set.
        /// </summary>
        public MainWndVM()
        {
            // Both the load result and a null value are checked, so a failed or empty load keeps
            // the default empty ComData.
            ComData comData;
            if (_comDataStorage.Load(out comData) && comData != null)
            {
                _comData = comData;
            }

            DeviceData deviceData;
            // Example: a stored ComPort "COM3" together with a stored device leaves _scannedDevice
            // null, so the target is COM3; only when both port and address are empty is the device
            // loaded.
            if (string.IsNullOrEmpty(_comData.ComPort) && string.IsNullOrEmpty(_comData.IpAddr) && _scannedDeviceStorage.Load(out deviceData))
            {
                _scannedDevice = deviceData;
            }

            // Reads App.TLOData.Info, so the application and its data must exist before this view
            // model is constructed.
            UpdateComDescription();
        }

        #endregion

        #region Text

        /// <summary>
        /// Setting a new text refreshes the edited text, its flags and the title.
        /// </summary>
        public TextInfoEx TextInfoEx
        {
            get { return _textInfoEx; }
            set
            {
                // Null is refused because Text, both flags and the title all read through this
                // object.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _textInfoEx = value;
                // All four dependent properties are raised, since the bound text and both flags
                // now come from the new object.
                OnPropertyChanged("TextInfoEx");
                OnPropertyChanged("Text");
                OnPropertyChanged("TextFlashing");
                OnPropertyChanged("TextScrolling");
                // The new object may have another path or Modified state, so the title is rebuilt.
                UpdateTitle();
            }
        }

        public string Text
        {
            get { return _textInfoEx.TextInfo.Text; }
            set
            {
                // Equal values are skipped so that rebinding the same text does not mark it
                // modified.
                if (value != _textInfoEx.TextInfo.Text)
                {
                    _textInfoEx.TextInfo.Text = value;
                    TextChanged("Text");
                }
            }
        }

        public bool TextFlashing
        {
            get { return _textInfoEx.TextInfo.Flashing; }
            set
            {
                if (value != _textInfoEx.TextInfo.Flashing)
                {
                    // The flags count as edits too: toggling flashing or scrolling marks the text
                    // modified.
                    _textInfoEx.TextInfo.Flashing = value;
                    TextChanged("TextFlashing");
                }
            }
        }

        public bool TextScrolling
        {
            get { return _textInfoEx.TextInfo.Scrolling; }
            set
            {
                if (value != _textInfoEx.TextInfo.Scrolling)
                {
                    _textInfoEx.TextInfo.Scrolling = value;
                    TextChanged("TextScrolling");
                }
            }
        }

        /// <summary>
        /// Asks whether to save a modified text before it is replaced or the window closes. True
        /// means go on: the text was unmodified, the user answered No, or the save succeeded.
        /// </summary>
        public bool Proceeding()
        {
            // An unmodified text needs no question, so the caller may go on at once.
            if (!_textInfoEx.Modified)
            {
                return true;
            }

            // The question names the full path, while the title shows only the file name; an empty
            // path uses msgUnknown.
            string textName = (_textInfoEx.Path != string.Empty) ? _textInfoEx.Path : _res.GetString("msgUnknown");
            MessageBoxResult result = MessageBox.Show(String.Format(_res.GetString("msgSaveChanges"), textName), App.Resx.GetString("appName"), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            // Cancel stops the caller's pending action, such as replacing the text or closing.
            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }
            // No discards the changes and lets the action go on without saving.
            if (result == MessageBoxResult.No)
            {
                return true;
            }

            // A successful save clears Modified; a cancelled or failed one leaves it set.
            TLOEditorCommands.SaveText.Execute(null, _commandTarget);
            return !_textInfoEx.Modified;
        }

        /// <summary>
        /// Shared end of every text edit: Modified is set before UpdateTitle runs, so the new title
        /// already carries the " *" mark.
        /// </summary>
        private void TextChanged(string propertyName)
        {
            _textInfoEx.Modified = true;
            OnPropertyChanged(propertyName);
            UpdateTitle();
        }

        #endregion

        #region Title

        public string AppTitle
        {
            get { return _appTitle; }
            set
            {
                // No change check here; the Title setter skips an unchanged result.
                _appTitle = value;
                UpdateTitle();
            }
        }

        public string Title
        {
            get { return _title; }
            private set
            {
                // Raises PropertyChanged only on a real change.
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Title is the application title, the file name of the text or msgUnknown, and a mark
        /// while the text is modified.
        /// </summary>
        public void UpdateTitle()
        {
            // Example: AppTitle "Editor", path texts\a.txt and Modified true give "Editor - a.txt
            // *"; an empty path puts msgUnknown in place of the file name.
            string textName = (_textInfoEx.Path != string.Empty) ? Path.GetFileName(_textInfoEx.Path) : _res.GetString("msgUnknown");
            Title = _appTitle + " - " + textName + (_textInfoEx.Modified ? " *" : "");
        }

        #endregion

        #region Connection

        /// <summary>
        /// Manual connection data; never null. Setting null clears it to an empty ComData, which
        /// means that kind of connection is not used. Each value is stored for the next run.
        /// </summary>
        public ComData ComData
        {
            get { return _comData; }
            set
            {
                // The scanned device is not cleared here, so a chosen device still comes first in
                // UpdateComDescription, and a serial device or a network device with scan data
                // comes first in GetCommunicationSettings.
                _comData = (value != null) ? value : new ComData();
                _comDataStorage.Store(_comData);
                UpdateComDescription();
            }
        }

        /// <summary>
        /// The device chosen in the search dialog, or null. A device is stored for the next run.
        /// </summary>
        public DeviceData ScannedDevice
        {
            get { return _scannedDevice; }
            set
            {
                _scannedDevice = value;
                // Setting null clears the target but leaves the stored device untouched, so it is
                // loaded again at the next start when no manual port or address is stored.
                if (_scannedDevice != null)
                {
                    _scannedDeviceStorage.Store(_scannedDevice);
                }
                UpdateComDescription();
            }
        }

        /// <summary>
        /// IP address of the target: the scanned network device or the manual address.
        /// </summary>
        public string DisplayIpAddr
        {
            get
            {
                // A network device without scan data falls back to the manual address, which may
                // be empty.
                NetworkDeviceData networkDevice = _scannedDevice as NetworkDeviceData;
                if (networkDevice != null && networkDevice.ScanData != null)
                {
                    return networkDevice.ScanData.IpAddr;
                }
                return _comData.IpAddr;
            }
        }

        /// <summary>
        /// Settings for the target: the scanned device, else the manual address or port.
        /// </summary>
        public CommunicationSettings GetCommunicationSettings()
        {
            CommunicationSettings settings = new CommunicationSettings();
            // Precedence: a scanned serial device, then any address from DisplayIpAddr, then the
            // manual port. Example: no device with both an address and a port set gives TcpIp,
            // because the address is checked first.
            SerialDeviceData serialDevice = _scannedDevice as SerialDeviceData;

            if (serialDevice != null)
            {
                settings.CommunicationMode = CommunicationMode.ComPort;
                settings.ComPort = serialDevice.ScanData.ComPort;
                settings.Baudrate = serialDevice.ScanData.Baudrate;
            }
            else if (!string.IsNullOrEmpty(DisplayIpAddr))
            {
                settings.CommunicationMode = CommunicationMode.TcpIp;
                settings.IpAdr = DisplayIpAddr;
            }
            else if (!string.IsNullOrEmpty(_comData.ComPort))
            {
                settings.CommunicationMode = CommunicationMode.ComPort;
                // Only the port is set here; Baudrate is filled only in the scanned serial case.
                settings.ComPort = _comData.ComPort;
            }

            // With no device, address or port, no field of the settings is set by this method.
            return settings;
        }

        /// <summary>
        /// Status bar text: the display info and the target.
        /// </summary>
        public string ComDescription
        {
            get { return _comDescription; }
            private set
            {
                if (value != _comDescription)
                {
                    _comDescription = value;
                    OnPropertyChanged("ComDescription");
                }
            }
        }

        public void UpdateComDescription()
        {
            string target;
            // The device alias with its interface comes first, then the manual address, then the
            // manual port, which may be empty. Example: alias "Hall" on interface "COM2" gives
            // "<info> - Hall (COM2)".
            if (_scannedDevice != null)
            {
                target = _scannedDevice.Alias + " (" + _scannedDevice.Interface + ")";
            }
            else if (!string.IsNullOrEmpty(_comData.IpAddr))
            {
                target = _comData.IpAddr;
            }
            else
            {
                target = _comData.ComPort;
            }

            // Info is read afresh on each call, so calling this again also refreshes the display
            // info part.
            string info = ((App)Application.Current).TLOData.Info;
            ComDescription = info + " - " + target;
        }

        public bool DeviceAvailable
        {
            get { return _deviceAvailable; }
            set
            {
                // Raises PropertyChanged only on a real change.
                if (value != _deviceAvailable)
                {
                    _deviceAvailable = value;
                    OnPropertyChanged("DeviceAvailable");
                }
            }
        }

        private bool IsNetworkTarget()
        {
            NetworkDeviceData networkDevice = _scannedDevice as NetworkDeviceData;
            // Mirrors the sources of DisplayIpAddr: a network device with scan data, or a manual
            // address.
            return (networkDevice != null && networkDevice.ScanData != null) || !string.IsNullOrEmpty(_comData.IpAddr);
        }

        private bool IsComPortTarget()
        {
            // A serial device always counts; otherwise only a manual port with no device and no
            // manual address, since an address takes precedence over the port.
            return (_scannedDevice is SerialDeviceData) || ((_scannedDevice == null) && string.IsNullOrEmpty(_comData.IpAddr) && !string.IsNullOrEmpty(_comData.ComPort));
        }

        #endregion

        #region Layout

        public double Zoom
        {
            get { return _layoutSettings.Zoom; }
            set
            {
                // Only Zoom raises PropertyChanged; the window bound properties store their value
                // without notifying.
                _layoutSettings.Zoom = value;
                OnPropertyChanged("Zoom");
            }
        }

        public double WindowWidth
        {
            get { return _wndBoundSettings.WindowWidth; }
            set { _wndBoundSettings.WindowWidth = value; }
        }

        public double WindowHeight
        {
            get { return _wndBoundSettings.WindowHeight; }
            set { _wndBoundSettings.WindowHeight = value; }
        }

        public double WindowTop
        {
            get { return _wndBoundSettings.WindowTop; }
            set { _wndBoundSettings.WindowTop = value; }
        }

        public double WindowLeft
        {
            get { return _wndBoundSettings.WindowLeft; }
            set { _wndBoundSettings.WindowLeft = value; }
        }

        /// <summary>
        /// Saves the zoom and the window bounds for the next run.
        /// </summary>
        public void SaveLayout()
        {
            // Nothing here saves automatically; the zoom and bounds are written only when this is
            // called.
            _layoutSettings.Save();
            _wndBoundSettings.Save();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Adds the bindings of ToggleFlash, ToggleScroll and InfoEasterEgg to the element, which
        /// is also the target of the save command in Proceeding.
        /// </summary>
        public void AddCommandbindings(UIElement cmdBindingElement)
        {
            if (cmdBindingElement == null)
            {
                throw new ArgumentNullException("cmdBindingElement");
            }

            // Stored before the bindings are added, so Proceeding routes SaveText to this element.
            _commandTarget = cmdBindingElement;
            // The toggles go through the property setters, so they also mark the text modified and
            // update the title.
            cmdBindingElement.CommandBindings.Add(new CommandBinding(TLOEditorCommands.ToggleFlash, (s, e) => { TextFlashing = !TextFlashing; }));
            cmdBindingElement.CommandBindings.Add(new CommandBinding(TLOEditorCommands.ToggleScroll, (s, e) => { TextScrolling = !TextScrolling; }));
            cmdBindingElement.CommandBindings.Add(new CommandBinding(TLOEditorCommands.InfoEasterEgg, HandleInfoEasterEggExecuted));
        }

        private void HandleInfoEasterEggExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string info = AssemblyInformation.Title + "\r\n" + AssemblyInformation.Version + "\r\n" + AssemblyInformation.Company + "\r\n" + AssemblyInformation.Copyright;
            MessageBox.Show(info, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public ICommand ScanCmd
        {
            get
            {
                if (_scanCmd == null)
                {
                    // Each toolbar command only raises its event; its subscribers carry out the
                    // action, and with none nothing happens.
                    _scanCmd = new RelayCommand(() => { OnEvent(ScanEvent); }, () => { return true; });
                }
                return _scanCmd;
            }
        }

        public ICommand ComSettingsCmd
        {
            get
            {
                if (_comSettingsCmd == null)
                {
                    _comSettingsCmd = new RelayCommand(() => { OnEvent(ComSettingsEvent); }, () => { return true; });
                }
                return _comSettingsCmd;
            }
        }

        /// <summary>
        /// Only for a scanned network device with scan data or a manual IP address.
        /// </summary>
        public ICommand NetDispConfigCmd
        {
            get
            {
                if (_netDispConfigCmd == null)
                {
                    // IsNetworkTarget is asked again on each requery, so the command follows
                    // changes of the target.
                    _netDispConfigCmd = new RelayCommand(() => { OnEvent(NetDispConfigEvent); }, IsNetworkTarget);
                }
                return _netDispConfigCmd;
            }
        }

        /// <summary>
        /// Only when the target is a COM port.
        /// </summary>
        public ICommand SerialDispConfigCmd
        {
            get
            {
                if (_serialDispConfigCmd == null)
                {
                    // IsComPortTarget is asked again on each requery, so the command is enabled
                    // only while the target is a COM port.
                    _serialDispConfigCmd = new RelayCommand(() => { OnEvent(SerialDispConfigEvent); }, IsComPortTarget);
                }
                return _serialDispConfigCmd;
            }
        }

        public ICommand TextFormatSettingsCmd
        {
            get
            {
                if (_textFormatSettingsCmd == null)
                {
                    _textFormatSettingsCmd = new RelayCommand(() => { OnEvent(TextFormatSettingsEvent); }, () => { return true; });
                }
                return _textFormatSettingsCmd;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with EventArgs.Empty; no data is passed, so subscribers read the target and text
        /// from this view model.
        /// </summary>
        public event EventHandler<EventArgs> ScanEvent;
        public event EventHandler<EventArgs> ComSettingsEvent;
        public event EventHandler<EventArgs> NetDispConfigEvent;
        public event EventHandler<EventArgs> SerialDispConfigEvent;
        public event EventHandler<EventArgs> TextFormatSettingsEvent;

        private void OnEvent(EventHandler<EventArgs> handler)
        {
            // The delegate is passed in as a parameter, so the null check and the call use the
            // same instance.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
