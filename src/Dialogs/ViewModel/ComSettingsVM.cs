/*
 * Holds the connection settings for one device and chooses between a serial COM port and a TCP/IP
 * address. ComData is the serializable pair that is passed in and out: its getter fills only the
 * field of the active transport, and its setter picks TCP when an IP address is present, otherwise
 * serial when a port is present. The selected COM port is stored as the current item of a
 * collection view over the sorted port names from SerialPort.GetPortNames, not as a string. When
 * DeviceData carries scan results, SyncScannedData runs after each change of transport, port or
 * address, and it sets ScannedDataActive and DisplayName by comparing the current values with the
 * scanned ones.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.ComponentModel;
using TLOEditor.Components.Helper;
using System.Windows.Data;
using TLOEditor.ViewModel;
using System.Resources;
using System.Reflection;

namespace TLOEditor.Dialogs.ViewModel
{
    /// <summary>
    /// Serializable value object whose fields default to empty strings, so the IsNullOrEmpty checks
    /// in the ComData setter treat a new instance as carrying no connection.
    /// </summary>
    [Serializable]
    public class ComData
    {
        public ComData()
        {
            ComPort = "";
            IpAddr = "";
        } //ComData

        public string ComPort { get; set; }
        public string IpAddr { get; set; }
    } // ComData

    /// <summary>
    /// ViewModel class for COM configuration
    /// </summary>
    public class ComSettingsVM : ViewModelBase, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Localized strings; only defDispName, the name shown when the settings do not match a
        /// scanned device, is read from here.
        /// </summary>
        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.ComSettingsDlgRes", Assembly.GetExecutingAssembly());


        /// <summary>
        /// Records whether the current DeviceData came with scan results; ScannedDataActive also
        /// requires the current settings to still match those results.
        /// </summary>
        private bool _scannedData;
        private DeviceData _deviceData;

        private bool _serialCom;
        private bool _tcpCom;

        private string _ipAdr;

        /// <summary>
        /// Keeps the scanned device name so that SyncScannedData can restore it when the settings
        /// are switched back to the scanned values.
        /// </summary>
        private string _alias = "";
        private ComData _comData = new ComData();
        private ICollectionView _cvComPortRange;
        private string[] _comPortRange;
        private string _displayName;

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        /// <summary>
        /// default ctor
        /// </summary>
        public ComSettingsVM()
        {
            // ComPortRange must be set first because it creates the collection view, and both the
            // ComPort setter called from SetDefaults and the ComPort getter use that view.
            ComPortRange = SerialPort.GetPortNames();
            Array.Sort(ComPortRange, new ComPortComparer());
            SetDefaults();
            ScannedDataActive = false;
        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Information about the device, that is currently to be configerd
        /// </summary>
        public DeviceData DeviceData
        {
            get { return _deviceData; }
            set
            {
                // Both scan flags are cleared first so that every path below starts without scan
                // state; only a device with ScanData sets them again.
                _scannedData = false;
                ScannedDataActive = false;

                _deviceData = value;

                if (DeviceData == null)
                {
                    SetDefaults();
                    return;
                }

                if (DeviceData is NetworkDeviceData)
                {
                    var devData = (NetworkDeviceData)DeviceData;

                    // With scan data, the scanned address and TCP transport replace any earlier
                    // settings. SyncScannedData runs inside these setters while _alias still holds
                    // the previous name, so DisplayName and _alias are assigned last to end up
                    // consistent.
                    if (devData.ScanData != null)
                    {
                        _scannedData = true;
                        ScannedDataActive = true;

                        IpAdr = devData.ScanData.IpAddr;
                        SerialCom = false;
                        TcpCom = true;
                        DisplayName = devData.Alias;
                        _alias = DisplayName;
                        return;
                    }

                    if (ComData == null)
                    {
                        SetDefaults();
                        return;
                    }
                }


                if (DeviceData is SerialDeviceData)
                {
                    var devData = (SerialDeviceData)DeviceData;

                    // This is the serial counterpart of the scanned network case: the scanned port
                    // becomes current in the port view and serial transport is selected.
                    if (devData.ScanData != null)
                    {
                        _scannedData = true;
                        ScannedDataActive = true;

                        ComPort = devData.ScanData.ComPort;
                        SerialCom = true;
                        TcpCom = false;
                        DisplayName = devData.Alias;
                        _alias = DisplayName;
                        return;
                    }

                    if (ComData == null)
                    {
                        SetDefaults();
                        return;
                    }
                }


            }
        } // DeviceData

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Indicates, if device parameters are scanned ones
        /// </summary>
        public bool ScannedDataActive
        { get; private set; }

        //--------------------------------------------------------------------------------
        public ComData ComData
        {
            get
            {
                // The getter rewrites the stored instance from the active transport on every read,
                // so the inactive field is always empty; for example, with TcpCom true the result
                // has an empty ComPort.
                _comData.ComPort = (SerialCom) ? ComPort : "";
                _comData.IpAddr = (TcpCom) ? IpAdr : "";
                return _comData;
            }

            set
            {
                _comData = value;
                // The IP address takes priority, so a ComData with both fields set selects TCP; if
                // both fields are empty, only the stored instance changes.
                if (!string.IsNullOrEmpty(_comData.IpAddr))
                {
                    IpAdr = _comData.IpAddr;
                    TcpCom = true;
                    SerialCom = false;
                    // ScannedDataActive is forced to false after the setters above, which
                    // overrides whatever SyncScannedData computed, while _scannedData stays as it
                    // was.
                    ScannedDataActive = false;
                    return;
                }

                if (!string.IsNullOrEmpty(_comData.ComPort))
                {
                    ComPort = _comData.ComPort;
                    TcpCom = false;
                    SerialCom = true;
                    ScannedDataActive = false;
                    return;
                }
            }
        } // ComData

        //--------------------------------------------------------------------------------
        public bool HasError
        { get; private set; }

        //--------------------------------------------------------------------------------
        public bool SerialCom
        {
            get { return _serialCom; }
            set
            {
                // SerialCom and TcpCom are independent flags, and every place in this class that
                // sets one also sets the other. Equal values return early, so PropertyChanged and
                // the sync run only on a real change.
                if (value == _serialCom)
                {
                    return;
                }
                
                _serialCom = value;
                OnPropertyChanged("SerialCom");
                SyncScannedData();
            }
        } // SerialCom

        //--------------------------------------------------------------------------------
        public bool TcpCom
        {
            get { return _tcpCom; }
            set
            {
                if (value == _tcpCom)
                {
                    return;
                }

                _tcpCom = value;
                OnPropertyChanged("TcpCom");
                SyncScannedData();
            }
        } // TcpCom

        //--------------------------------------------------------------------------------
        public string IpAdr
        {
            get { return _ipAdr; }
            set
            {
                if (value != _ipAdr)
                {
                    _ipAdr = value;
                    OnPropertyChanged("IpAdr");
                    SyncScannedData();
                }
            }
        } // IpAdr

        //--------------------------------------------------------------------------------
        public string[] ComPortRange
        {
            get
            {
                return _comPortRange;
            }
            set
            {
                _comPortRange = value;
                // Each assignment creates the default view for the new array and subscribes to it,
                // so port selection follows that view's current item.
                _cvComPortRange = CollectionViewSource.GetDefaultView(ComPortRange);
                _cvComPortRange.CurrentChanged += ComPortCollectionViewCurrentChanged;
            }
        } // ComPortRange

        //--------------------------------------------------------------------------------
        public string ComPort
        {
            get
            {
                // If no item is current, the first port is made current; if the list is empty, a
                // fixed fallback name is returned, so this getter never returns null.
                var ret = _cvComPortRange.CurrentItem as string;
                if (ret == null)
                {
                    _cvComPortRange.MoveCurrentToFirst();
                    ret = _cvComPortRange.CurrentItem as string;
                }

                if (ret == null)
                {
                    ret = "COM77";
                }

                return ret;
            }
            set
            {
                // A name that is not in the list leaves no current item, and the getter then falls
                // back to the first port. SyncScannedData may also run through CurrentChanged, and
                // running it twice gives the same result.
                _cvComPortRange.MoveCurrentTo(value);
                SyncScannedData();
            }
        }

        //--------------------------------------------------------------------------------
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value != _displayName)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        } // DisplayName


        #endregion Properties

        #region Events Sub / Pub

        //--------------------------------------------------------------------------------
        public string Error
        {
            // Error and the indexer return null for every input, so IDataErrorInfo reports no
            // validation error for any property.
            get { return null; }
        }

        //--------------------------------------------------------------------------------
        public string this[string name]
        {
            get
            {
                if (name == "IpAdr")
                {
                    return null;
                }

                return null;
            }
        }


        //--------------------------------------------------------------------------------
        private void ComPortCollectionViewCurrentChanged(object sender, EventArgs e)
        {
            SyncScannedData();
        }

        #endregion Events Sub / Pub

        #region Public Functions

        #endregion Public Functions

        #region Private Functions

        //--------------------------------------------------------------------------------
        private void SetDefaults()
        {
            // The defaults select TCP with a fixed address, the first port of the sorted list when
            // there is one, and the localized default name.
            DisplayName = _res.GetString("defDispName");

            SerialCom = false;
            TcpCom = true;

            // The length check avoids indexing an empty port list on machines that have no serial
            // ports.
            if (ComPortRange.Length != 0)
            {
                ComPort = ComPortRange[0];
            }

            IpAdr = "169.254.11.91";
        } // SetDefaults

        //--------------------------------------------------------------------------------
        private void SyncScannedData()
        {
            // Without scan results there is nothing to compare, so ScannedDataActive keeps its
            // current value.
            if (_scannedData == false)
            {
                // no scanned data
                return;
            }

            if (_deviceData == null)
            {
                // no device data available
                return;
            }

            // Only the active transport is compared. The settings count as scanned only when the
            // device type matches the transport and the current address or port equals the scanned
            // one; for example, changing IpAdr of a scanned network device away from the scanned
            // address turns ScannedDataActive off. If neither transport is active, the flag stays
            // as it was.
            if (TcpCom)
            {
                if (DeviceData is NetworkDeviceData)
                {
                    var devData = (NetworkDeviceData)DeviceData;
                    ScannedDataActive = (IpAdr == devData.ScanData.IpAddr);
                }
                else
                {
                    ScannedDataActive = false;
                }
            }

            else if (SerialCom)
            {
                if (DeviceData is SerialDeviceData)
                {
                    var devData = (SerialDeviceData)DeviceData;
                    ScannedDataActive = (ComPort == devData.ScanData.ComPort);
                }
                else
                {
                    ScannedDataActive = false;
                }
            }


            // DisplayName follows the match: it shows the scanned alias while the settings match
            // the scan and the localized default name otherwise.
            if (ScannedDataActive)
            {
                DisplayName = _alias;
                return;
            }

            DisplayName = _res.GetString("defDispName");
        } // SyncScannedData

        #endregion Private Functions

        #region EventReceivers
        #endregion EventReceivers
    }
}
