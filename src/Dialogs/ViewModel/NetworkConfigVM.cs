/*
 * Edits one device's network settings and sends them to it, either as a UDP broadcast or over a
 * TCP connection. Setting DeviceData copies the scanned values of the device's current interface
 * into bindable properties, and switching WLANSettingsEnabled reloads them through UpdateData. The
 * IDataErrorInfo indexer checks one field per call, sets that field's error flag and recomputes
 * HasError through UpdateError. StartNetConfig builds a TLONetConfig from the properties and
 * converts it to UDP or TCP form according to ConfigMode. The scanner and connection handlers move
 * work onto the WPF dispatcher thread, clear the in-progress flag and report the outcome through
 * UdpNetConfigFinished or TcpNetConfigFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TLOEditor.ViewModel;
using TLOEditor.Communication.Scanner;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using System.Resources;
using TLOEditor.Communication;
using TLOEditor.Components.Storage;


namespace TLOEditor.Dialogs.ViewModel
{
    public class NetworkConfigVM : ViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// BROADCAST sends the config through the shared UdpScanner; TCP connects to
        /// DeviceToConfigIp through the CommunicationHandler.
        /// </summary>
        public enum CONFIG_MODE
        {
            BROADCAST,
            TCP
        }
        public enum WLAN_MODE
        {
            AUTOMATIC,
            MANUAL
        }
        /// <summary>
        /// Raised at most once per UDP run: either with the first reply from the configured MAC, or
        /// with a failure result built when the scan ends without such a reply.
        /// </summary>
        public event EventHandler<TLOConfigResponseEventArgs> UdpNetConfigFinished;
        /// <summary>
        /// Raised only after a transmission completes with a TLONetConfigProtocol; a failed connect
        /// just clears the in-progress flag and raises nothing.
        /// </summary>
        public event EventHandler<TLOResponseEventArgs> TcpNetConfigFinished;
        /// <summary>
        /// One scanner serves every UDP run; InitUdpConfigurator sets it up once, and each run only
        /// swaps its request list.
        /// </summary>
        private UdpScanner _udpConfigurator = new UdpScanner((int)UdpScanPorts.UDPRxPort, (int)UdpScanPorts.UDPTxPort);
        /// <summary>
        /// Reused for every TCP run; StartTcpNetConfig replaces its ComChannel each time, while the
        /// two event subscriptions made in the constructor stay.
        /// </summary>
        private CommunicationHandler _comHandler = new CommunicationHandler();

        /// <summary>
        /// The last scan response; UpdateData reads it again when the Ethernet/WLAN switch changes.
        /// </summary>
        private TLOScanResponseEventArgs _deviceData;
        /// <summary>
        /// Per-field validation flags written by the indexer and its helpers and combined by
        /// UpdateError; the password, confirm-password and SSID flags only count while WLAN is
        /// selected.
        /// </summary>
        private bool _ipAddrHasError;
        private bool _subnetHasError;
        private bool _gatewayHasError;
        private bool _primDnsHasError;
        private bool _secDnsHasError;
        private bool _hostNameHasError;
        private bool _confirmPwdHasError;
        private bool _passwordHasError;
        private bool _ssidHasError;

        // Properties for udp config
        private bool _udpConfigInProgress;
        /// <summary>
        /// The request being broadcast; its MacAddr filters the replies and fills the failure
        /// result if none match.
        /// </summary>
        private TLOUdpConfigData _udpConfig;
        /// <summary>
        /// Null until a matching reply arrives; StartUdpNetConfig resets it so a previous run's
        /// result can't be reported again.
        /// </summary>
        private TLOConfigResponseEventArgs _udpConfigResult;

        // Properties for tcp config
        private bool _tcpConfigInProgress;

        /// <summary>
        /// Setting WLANSettingsEnabled to true here changes the field from false, so UpdateData
        /// runs but returns at once because no device data is set yet.
        /// </summary>
        public NetworkConfigVM()
        {
            WLANSettingsEnabled = true;
            PwdEnabled = true;
            ConfigMode = CONFIG_MODE.BROADCAST;
            EnableEthWlanSwitch = false;
            IpAddrInfo = "";
            InitUdpConfigurator();
            // The handlers are attached once here and shared by every later TCP run.
            _comHandler.TransmissionCompleted += ComTransmissionCompletedHandler;
            _comHandler.ConnectAsyncCompleted += ComConnectAsyncCompletedHandler;
        }


        /// <summary>
        /// Set to BROADCAST by the constructor; StartNetConfig and IsConfigInProgress branch on it.
        /// </summary>
        public CONFIG_MODE ConfigMode { get; set; }
        /// <summary>
        /// Only the setter is public. It copies the Ethernet values for ETH or ETH_SERVICE and the
        /// WLAN values for WLAN or WLAN_AP; any other interface stores the data but changes no
        /// field.
        /// </summary>
        public TLOScanResponseEventArgs DeviceData
        {
            private get { return _deviceData; }
            set 
            { 
                _deviceData = value;
                // Assigning null keeps every field as it was.
                if (_deviceData == null)
                {
                    return;
                }
                TLOScanResponseEventArgs.NetInterface net = _deviceData.GetNetInterface();
                if (net == TLOScanResponseEventArgs.NetInterface.ETH || net == TLOScanResponseEventArgs.NetInterface.ETH_SERVICE)
                {
                    IpAddrInfo = "ETH";
                    // The backing field is written directly, so UpdateData does not run a second
                    // time and no WLANSettingsEnabled change is raised.
                    _wlanSettingsEnabled = false;
                    // Changing Password also resets ConfirmPassword to "" in its setter; the next
                    // line sets it explicitly in case Password was already empty.
                    Password = "";
                    ConfirmPassword = "";
                    MacAddr = _deviceData.MacAddrEth;
                    // DhcpOn is always stored as the inverse of DhcpOff; the two flags are
                    // separate bindable properties with no link between them.
                    DhcpOff = _deviceData.ModeEth == NetConfigData.IP_MODE.STATIC;
                    DhcpOn = !DhcpOff;
                    IpAddr = _deviceData.IpAddrEth;
                    Subnetmask = _deviceData.SubnetMaskEth;
                    Gateway = _deviceData.GatewayEth;
                    PrimaryDns = _deviceData.Dns1Eth;
                    SecondaryDns = _deviceData.Dns2Eth;
                    HostName = _deviceData.HostName;
                    Alias = _deviceData.Alias;
                }
                else if (net == TLOScanResponseEventArgs.NetInterface.WLAN || net == TLOScanResponseEventArgs.NetInterface.WLAN_AP)
                {
                    IpAddrInfo = "WLAN";
                    _wlanSettingsEnabled = true;
                    Password = "";
                    // Unlike the Ethernet branch, the confirmation becomes null while Password is
                    // "", so ValidateConfirmPassword reports a mismatch ("" != null) until the
                    // user types a confirmation.
                    ConfirmPassword = null;
                    SSID = _deviceData.SSIDWlan;
                    MacAddr = _deviceData.MacAddrWlan;
                    DhcpOff = _deviceData.ModeWlan == NetConfigData.IP_MODE.STATIC;
                    DhcpOn = !DhcpOff;
                    IpAddr = _deviceData.IpAddrWlan;
                    Subnetmask = _deviceData.SubnetMaskWlan;
                    Gateway = _deviceData.GatewayWlan;
                    PrimaryDns = _deviceData.Dns1Wlan;
                    SecondaryDns = _deviceData.Dns2Wlan;
                    HostName = _deviceData.HostName;
                    Alias = _deviceData.Alias;
                }
            }
        }

        /// <summary>
        /// Reloads the fields only when the Ethernet/WLAN switch matches the device's reported
        /// interface; otherwise it clears the address fields and selects DHCP. Example: for a
        /// device scanned on ETH, turning WLAN on takes the last branch and leaves IP, subnet,
        /// gateway and DNS empty.
        /// </summary>
        private void UpdateData()
        {
            if (DeviceData == null)
            {
                return;
            }
            TLOScanResponseEventArgs.NetInterface net = DeviceData.GetNetInterface();
            if ((net == TLOScanResponseEventArgs.NetInterface.ETH || net == TLOScanResponseEventArgs.NetInterface.ETH_SERVICE) && !WLANSettingsEnabled)
            {
                Password = "";
                ConfirmPassword = "";
                MacAddr = _deviceData.MacAddrEth;
                DhcpOff = _deviceData.ModeEth == NetConfigData.IP_MODE.STATIC;
                DhcpOn = !DhcpOff;
                IpAddr = _deviceData.IpAddrEth;
                Subnetmask = _deviceData.SubnetMaskEth;
                Gateway = _deviceData.GatewayEth;
                PrimaryDns = _deviceData.Dns1Eth;
                SecondaryDns = _deviceData.Dns2Eth;
                HostName = _deviceData.HostName;
                Alias = _deviceData.Alias;
            }
            else if ((net == TLOScanResponseEventArgs.NetInterface.WLAN || net == TLOScanResponseEventArgs.NetInterface.WLAN_AP) && WLANSettingsEnabled)
            {
                Password = "";
                ConfirmPassword = null;
                SSID = _deviceData.SSIDWlan;
                MacAddr = _deviceData.MacAddrWlan;
                DhcpOff = _deviceData.ModeWlan == NetConfigData.IP_MODE.STATIC;
                DhcpOn = !DhcpOff;
                IpAddr = _deviceData.IpAddrWlan;
                Subnetmask = _deviceData.SubnetMaskWlan;
                Gateway = _deviceData.GatewayWlan;
                PrimaryDns = _deviceData.Dns1Wlan;
                SecondaryDns = _deviceData.Dns2Wlan;
                HostName = _deviceData.HostName;
                Alias = _deviceData.Alias;
            }
            else
            {
                // DhcpOff is set to false first, so a null IpAddr or Subnetmask becomes "" before
                // the fields are cleared below.
                DhcpOff = false;
                DhcpOn = !DhcpOff;
                IpAddr = "";
                Subnetmask = "";
                Gateway = "";
                PrimaryDns = "";
                SecondaryDns = "";
            }
        }

        /// <summary>
        /// Copied into ConfigIp; the TCP path connects to this address.
        /// </summary>
        public string DeviceToConfigIp { get; set; }

        /// <summary>
        /// Each read builds a new object from the current property values. The interface is WLAN
        /// when WLANSettingsEnabled is set and ETH otherwise, and only the WLAN branch carries the
        /// SSID and password.
        /// </summary>
        private TLONetConfig ConfigData
        {
            get
            {
                TLONetConfig configData = new TLONetConfig();
                configData.SetNetInterface(WLANSettingsEnabled ? TLOScanResponseEventArgs.NetInterface.WLAN : TLOScanResponseEventArgs.NetInterface.ETH);
                configData.ConfigIp = DeviceToConfigIp;
                configData.HostName = HostName;
                configData.Alias = Alias;
                if (configData.GetNetInterface() == TLOScanResponseEventArgs.NetInterface.ETH || configData.GetNetInterface() == TLOScanResponseEventArgs.NetInterface.ETH_SERVICE)
                {
                    configData.MacAddrEth = MacAddr;
                    // DhcpOff selects a STATIC address mode; otherwise the mode is DHCP.
                    configData.ModeEth = DhcpOff ? NetConfigData.IP_MODE.STATIC : NetConfigData.IP_MODE.DHCP;
                    configData.IpAddrEth = IpAddr;
                    configData.SubnetMaskEth = Subnetmask;
                    configData.GatewayEth = Gateway;
                    configData.Dns1Eth = PrimaryDns;
                    configData.Dns2Eth = SecondaryDns;
                }
                else if (configData.GetNetInterface() == TLOScanResponseEventArgs.NetInterface.WLAN || configData.GetNetInterface() == TLOScanResponseEventArgs.NetInterface.WLAN_AP)
                {
                    configData.MacAddrWlan = MacAddr;
                    configData.ModeWlan = DhcpOff ? NetConfigData.IP_MODE.STATIC : NetConfigData.IP_MODE.DHCP;
                    configData.IpAddrWlan = IpAddr;
                    configData.SubnetMaskWlan = Subnetmask;
                    configData.GatewayWlan = Gateway;
                    configData.Dns1Wlan = PrimaryDns;
                    configData.Dns2Wlan = SecondaryDns;
                    configData.SSIDWlan = SSID;
                    configData.Password = Password;
                }
                else
                {
                    throw new ArgumentException(configData.GetNetInterface().ToString() + " not supported.");
                }
                return configData;
            }
        }

        /// <summary>
        /// Recomputed by UpdateError each time the indexer checks a field, so it reflects only the
        /// fields checked so far.
        /// </summary>
        public bool HasError { get; private set; }

        public bool EnableEthWlanSwitch { get; set; }

        /// <summary>
        /// "ETH" or "WLAN", taken from the interface of the last non-null DeviceData; empty until
        /// then.
        /// </summary>
        public string IpAddrInfo { get; private set; }

        // The Network config doesn't depend on the comHandling to broadcast the packages.
        // Using this attribute to inform the view model if the udp or tcp/ic network config
        // tool should be used.
        public bool IsConfigBroadcast { get { return ConfigMode == CONFIG_MODE.BROADCAST; } }

        /// <summary>
        /// Starts true while _dhcpOn starts false, so the pair is consistent before any device data
        /// arrives. Turning DHCP on changes a null IP or subnet to "", which the indexer accepts
        /// under DhcpOn; a null value would fail IPAddress.TryParse in either mode.
        /// </summary>
        private bool _dhcpOff = true;
        public bool DhcpOff
        {
            get { return _dhcpOff; }
            set
            {
                if (value != _dhcpOff)
                {
                    _dhcpOff = value;
                    OnPropertyChanged("DhcpOff");
                    if (_dhcpOff)
                    {
                        if (IpAddr == "") { IpAddr = null; }
                        if (Subnetmask == "") { Subnetmask = null; }
                    }
                    else
                    {
                        if (IpAddr == null) { IpAddr = ""; }
                        if (Subnetmask == null) { Subnetmask = ""; }
                    }
                }
            }
        }
        /// <summary>
        /// The setter does not touch DhcpOff; callers set both flags.
        /// </summary>
        private bool _dhcpOn;
        public bool DhcpOn
        {
            get { return _dhcpOn; }
            set
            {
                if (value != _dhcpOn)
                {
                    _dhcpOn = value;
                    OnPropertyChanged("DhcpOn");
                }
            }
        }

        /// <summary>
        /// This setter and the similar ones below raise PropertyChanged only when the value
        /// actually differs.
        /// </summary>
        private string _ipAddr;
        public string IpAddr
        {
            get { return this._ipAddr; }
            set
            {
                if (value != this._ipAddr)
                {
                    this._ipAddr = value;
                    OnPropertyChanged("IpAddr");
                }
            }
        }

        private string _subnetmask;
        public string Subnetmask
        {
            get { return this._subnetmask; }
            set
            {
                if (value != this._subnetmask)
                {
                    this._subnetmask = value;
                    OnPropertyChanged("Subnetmask");
                }
            }
        }

        private string _gateway;
        public string Gateway
        {
            get { return this._gateway; }
            set
            {
                if (value != this._gateway)
                {
                    this._gateway = value;
                    OnPropertyChanged("Gateway");
                }
            }
        }

        private string _primaryDns;
        public string PrimaryDns
        {
            get { return this._primaryDns; }
            set
            {
                if (value != this._primaryDns)
                {
                    this._primaryDns = value;
                    OnPropertyChanged("PrimaryDns");
                }
            }
        }

        private string _secondaryDns;
        public string SecondaryDns
        {
            get { return this._secondaryDns; }
            set
            {
                if (value != this._secondaryDns)
                {
                    this._secondaryDns = value;
                    OnPropertyChanged("SecondaryDns");
                }
            }
        }

        private string _hostName;
        public string HostName
        {
            get { return this._hostName; }
            set
            {
                if (value != this._hostName)
                {
                    this._hostName = value;
                    OnPropertyChanged("HostName");
                }
            }
        }

        private string _alias;
        public string Alias
        {
            get { return this._alias; }
            set
            {
                if (value != this._alias)
                {
                    this._alias = value;
                    OnPropertyChanged("Alias");
                }
            }
        }

        private string _macAddr;
        public string MacAddr
        {
            get { return this._macAddr; }
            set
            {
                if (value != this._macAddr)
                {
                    this._macAddr = value;
                    OnPropertyChanged("MacAddr");
                }
            }
        }

        /// <summary>
        /// The DeviceData setter writes the backing field directly, so UpdateData runs here only
        /// when the user or the view changes the switch.
        /// </summary>
        private bool _wlanSettingsEnabled;
        public bool WLANSettingsEnabled
        {
            get { return this._wlanSettingsEnabled; }
            set
            {
                if (value != this._wlanSettingsEnabled)
                {
                    this._wlanSettingsEnabled = value;
                    OnPropertyChanged("WLANSettingsEnabled");
                    // The change is announced before the reload, and then each field raises its
                    // own change.
                    UpdateData();
                }
            }
        }
        private bool _pwdEnabled;
        public bool PwdEnabled
        {
            get { return this._pwdEnabled; }
            set
            {
                if (value != this._pwdEnabled)
                {
                    this._pwdEnabled = value;
                    OnPropertyChanged("PwdEnabled");
                }
            }
        }

        private string _ssid;
        public string SSID
        {
            get { return this._ssid; }
            set
            {
                if (value != this._ssid)
                {
                    this._ssid = value;
                    OnPropertyChanged("SSID");
                }
            }
        }

        /// <summary>
        /// Any change clears ConfirmPassword. The confirmation must be typed again, and until then
        /// ValidateConfirmPassword flags a mismatch unless the new password is also "".
        /// </summary>
        private string _password;
        public string Password
        {
            get { return this._password; }
            set
            {
                if (value != this._password)
                {
                    this._password = value;
                    OnPropertyChanged("Password");
                    ConfirmPassword = "";
                }
            }
        }

        private string _confirmPassword;
        public string ConfirmPassword
        {
            get { return this._confirmPassword; }
            set
            {
                if (value != this._confirmPassword)
                {
                    this._confirmPassword = value;
                    OnPropertyChanged("ConfirmPassword");
                }
            }
        }

        /// <summary>
        /// There is no object-level error; every message comes from the per-property indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Each named branch updates that field's flag, calls UpdateError and returns a localized
        /// message or null. Names not listed here, and Alias, always return null.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (name == "IpAddr")
                {
                    // An empty address is accepted only under DHCP. Example: DhcpOn with IpAddr ""
                    // gives no error, while DhcpOff with "" fails TryParse and returns
                    // ErrInvalidIP. Null fails in both modes.
                    if (DhcpOn && IpAddr == "")
                    {
                        _ipAddrHasError = false;
                        UpdateError();
                        return null;
                    }
                    IPAddress addr;
                    // Any text IPAddress can parse is accepted, IPv6 included.
                    if (IPAddress.TryParse(IpAddr, out addr))
                    {
                        _ipAddrHasError = false;
                        UpdateError();
                        return null;
                    }
                    _ipAddrHasError = true;
                    UpdateError();
                    return _res.GetString("ErrInvalidIP");
                }
                if (name == "Subnetmask")
                {
                    if (DhcpOn && Subnetmask == "")
                    {
                        _subnetHasError = false;
                        UpdateError();
                        return null;
                    }
                    IPAddress mask;
                    // The mask is checked only as address syntax, in the same way as the IP
                    // address.
                    if (IPAddress.TryParse(Subnetmask, out mask))
                    {
                        _subnetHasError = false;
                        UpdateError();
                        return null;
                    }
                    _subnetHasError = true;
                    UpdateError();
                    return _res.GetString("ErrInvalidSubnet");
                }
                if (name == "Gateway")
                {
                    IPAddress gateway;
                    // Gateway and both DNS entries are optional: null or empty is valid whatever
                    // the DHCP mode.
                    if (string.IsNullOrEmpty(Gateway) || IPAddress.TryParse(Gateway, out gateway))
                    {
                        _gatewayHasError = false;
                        UpdateError();
                        return null;
                    }
                    _gatewayHasError = true;
                    UpdateError();
                    return _res.GetString("ErrInvalidGateway");
                }
                if (name == "PrimaryDns")
                {
                    IPAddress dns;
                    if (string.IsNullOrEmpty(PrimaryDns) || IPAddress.TryParse(PrimaryDns, out dns))
                    {
                        _primDnsHasError = false;
                        UpdateError();
                        return null;
                    }
                    _primDnsHasError = true;
                    UpdateError();
                    return _res.GetString("ErrInvalidDns");
                }
                if (name == "SecondaryDns")
                {
                    IPAddress dns;
                    if (string.IsNullOrEmpty(SecondaryDns) || IPAddress.TryParse(SecondaryDns, out dns))
                    {
                        _secDnsHasError = false;
                        UpdateError();
                        return null;
                    }
                    _secDnsHasError = true;
                    UpdateError();
                    return _res.GetString("ErrInvalidDns");
                }
                // These fields are handed to helpers that set their own flags and call UpdateError
                // themselves.
                if (name == "HostName")
                {
                    return ValidateHostName();
                }
                if (name == "Alias")
                {
                    return null;
                }
                if (name == "SSID")
                {
                    return ValidateSSID();
                }
                if (name == "ConfirmPassword")
                {
                    return ValidateConfirmPassword();
                }
                if (name == "Password")
                {
                    return ValidatePassword();
                }
                return null;
            }

        }

        /// <summary>
        /// The WLAN-only flags count only while WLAN is selected. Example: with _ssidHasError set
        /// and Ethernet selected, HasError stays false.
        /// </summary>
        private void UpdateError()
        {
            HasError = _ipAddrHasError || _subnetHasError || _gatewayHasError || _primDnsHasError || _secDnsHasError || _hostNameHasError;
            if (WLANSettingsEnabled)
            {
                HasError = HasError || _confirmPwdHasError || _passwordHasError || _ssidHasError;
            }
        }

        /// <summary>
        /// A null host name returns no error and leaves the previous flag as it was. Otherwise the
        /// name needs at least one character, and only letters, digits, '-' and '_' are allowed;
        /// "dev-01" passes and "dev 01" fails.
        /// </summary>
        private string ValidateHostName()
        {
            string error = null;
            if (HostName == null)
            {
                return error;
            }
            _hostNameHasError = false;
            Regex reg = new Regex(@"^[a-zA-Z0-9\-_]*$");
            // The pattern's * also matches an empty string, so the IsNullOrEmpty check is what
            // rejects "".
            if (!reg.Match(HostName).Success || string.IsNullOrEmpty(HostName))
            {
                _hostNameHasError = true;
                error = _res.GetString("ErrInvalidHostname");
            }
            UpdateError();
            return error;
        }

        /// <summary>
        /// The flag is cleared and HasError recomputed before the early return, so leaving WLAN
        /// mode removes a stale mismatch. Example: with WLAN selected, Password "abc" and
        /// ConfirmPassword "" returns ErrInvalidPwd.
        /// </summary>
        private string ValidateConfirmPassword()
        {
            string error = null;
            _confirmPwdHasError = false;
            UpdateError();

            if (!WLANSettingsEnabled)
            {
                return null;
            }
            if (Password != ConfirmPassword)
            {
                _confirmPwdHasError = true;
                error = _res.GetString("ErrInvalidPwd");
            }
            UpdateError();
            return error;
        }

        /// <summary>
        /// There is no password rule; this only clears the flag and recomputes HasError.
        /// </summary>
        private string ValidatePassword()
        {
            string error = null;
            _passwordHasError = false;
            UpdateError();
            return error;
        }

        /// <summary>
        /// The message is returned even in Ethernet mode, but UpdateError ignores the flag there.
        /// </summary>
        private string ValidateSSID()
        {
            string error = null;
            _ssidHasError = false;
            if (string.IsNullOrEmpty(SSID))
            {
                _ssidHasError = true;
                error = _res.GetString("ErrEmptySSID");
            }
            UpdateError();
            return error;
        }

        /// <summary>
        /// Each call reads ConfigData once, so the values sent are the property values at the
        /// moment of the call.
        /// </summary>
        public void StartNetConfig()
        {
            // Check the ConfigMode and fill the ConfigData depending on the ConfigMode.
            if (ConfigMode == CONFIG_MODE.BROADCAST)
            {
                TLOUdpConfigData udpConfig = ConfigData.ToUdpConfig();
                StartUdpNetConfig(udpConfig);
            }
            else if (ConfigMode == CONFIG_MODE.TCP)
            {
                TLOTcpConfigData tcpConfig = ConfigData.ToTcpConfig();
                StartTcpNetConfig(tcpConfig);
            }
            else
            {
                // Reached only if ConfigMode holds a value outside the two enum members.
                throw new ArgumentException("Config Mode nost supported! " + ConfigMode.ToString());
            }
        }

        /// <summary>
        /// Reports the flag of the currently selected mode only; both private flag setters raise
        /// the change under this property's name.
        /// </summary>
        public bool IsConfigInProgress
        {
            get
            {
                if (ConfigMode == CONFIG_MODE.BROADCAST)
                {
                    return IsUdpConfigInProgress;
                }
                else if (ConfigMode == CONFIG_MODE.TCP)
                {
                    return IsTcpConfigInProgress;
                }
                return false;
            }
        }

        #region Udp Config

        /// <summary>
        /// The request list is replaced by a single ASCII-encoded serialized config, so packets
        /// from earlier runs are not sent again. The flag is set before StartRequest so that even
        /// an immediate reply passes the in-progress check in the response handler.
        /// </summary>
        private void StartUdpNetConfig(TLOUdpConfigData udpConfig)
        {
            _udpConfig = udpConfig;
            _udpConfigResult = null;
            _udpConfigurator.BroadcastRequests.Clear();
            _udpConfigurator.BroadcastRequests.Add(Encoding.ASCII.GetBytes(_udpConfig.Serialize()));
            IsUdpConfigInProgress = true;
            _udpConfigurator.StartRequest();
        }

        /// <summary>
        /// Raises the change as IsConfigInProgress, the property the view binds to.
        /// </summary>
        private bool IsUdpConfigInProgress
        {
            get { return _udpConfigInProgress; }
            set
            {
                if(value != _udpConfigInProgress)
                {
                    _udpConfigInProgress = value;
                    OnPropertyChanged("IsConfigInProgress");
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread; when called from another thread it calls itself again through
        /// Dispatcher.Invoke and waits for that call to finish.
        /// </summary>
        private void UdpConfigResponseHandler(object sender, UdpResponseEventArgs e)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                TLOConfigResponseEventArgs responseArgs = e as TLOConfigResponseEventArgs;
                // Only a reply from the MAC address being configured counts, and only the first
                // one; other devices answering the broadcast are ignored.
                if (responseArgs.Mac == _udpConfig.MacAddr && IsUdpConfigInProgress)
                {
                    _udpConfigResult = responseArgs;
                    // StopRequest runs on a pool thread, so the UI thread goes on to clear the
                    // flag and raise the event without waiting for the scanner to stop.
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        _udpConfigurator.StopRequest();
                    });
                    IsUdpConfigInProgress = false;
                    OnUdpNetConfigFinished(_udpConfigResult);
                }
            }
            else
            {
                Action<object, UdpResponseEventArgs> action = UdpConfigResponseHandler;
                System.Windows.Application.Current.Dispatcher.Invoke(action, sender, e);
            }
        }

        /// <summary>
        /// Moved to the UI thread with BeginInvoke, so it is queued and may run after a response
        /// that was dispatched earlier.
        /// </summary>
        private void UdpConfigFinishedHandler(object sender, UdpScanFinishedEventArgs e)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // The response handler has already reported this config when the scan still ends
                // normally after a matching reply; it is reported once.
                if (!IsUdpConfigInProgress)
                {
                    return;
                }
                IsUdpConfigInProgress = false;
                if (_udpConfigResult == null)
                {
                    // With no matching reply, failure is reported with the configured MAC and
                    // command.
                    _udpConfigResult = new TLOConfigResponseEventArgs
                        {
                            Success = false,
                            Mac = _udpConfig.MacAddr,
                            Command = _udpConfig.Command
                        };
                }
                OnUdpNetConfigFinished(_udpConfigResult);
            }
            else
            {
                Action<object, UdpScanFinishedEventArgs> action = UdpConfigFinishedHandler;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action, sender, e);
            }
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call can't leave a null handler to invoke.
        /// </summary>
        private void OnUdpNetConfigFinished(TLOConfigResponseEventArgs args)
        {
            EventHandler<TLOConfigResponseEventArgs> handler = UdpNetConfigFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Runs once from the constructor: the scanner gets an empty request list, the
        /// config-response parser and both handlers, plus its retry, wait and response-count
        /// settings.
        /// </summary>
        private void InitUdpConfigurator()
        {
            _udpConfigurator.BroadcastRequests = new List<byte[]>();
            _udpConfigurator.MultiIpAddr = false;
            _udpConfigurator.SingleRequestMode = false;
            _udpConfigurator.ResponseParser = new TLOConfigResponseParser();
            _udpConfigurator.Response += UdpConfigResponseHandler;
            _udpConfigurator.ScanFinished += UdpConfigFinishedHandler;
            _udpConfigurator.RequestRetry = 1;
            _udpConfigurator.RequestWait = 1000;
            _udpConfigurator.RequestWaitCount = 10;
            _udpConfigurator.MaxResponseCount = 1000;
        }

        #endregion
        #region  Tcp/Ic Config

        /// <summary>
        /// Builds TcpIp settings aimed at the config's ConfigIp, takes a channel from
        /// CmdComChannelFactory and stores a new protocol holding the config. The flag is set
        /// before the async connect starts; the connect handler continues the run.
        /// </summary>
        private void StartTcpNetConfig(TLOTcpConfigData tcpConfig)
        {
            CommunicationSettings com = new CommunicationSettings();
            com.CommunicationMode = CommunicationMode.TcpIp;
            com.IpAdr = tcpConfig.ConfigIp;
            ComChannelFactory fac = new CmdComChannelFactory();
            _comHandler.ComChannel = fac.GetComChannel(com);
            NetConfigProtocol = new TLONetConfigProtocol();
            NetConfigProtocol.ConfigData = tcpConfig;
            IsTcpConfigInProgress = true;
            _comHandler.ConnectAsync(false);
        }

        private bool IsTcpConfigInProgress
        {
            get { return _tcpConfigInProgress; }
            set
            {
                if (value != _tcpConfigInProgress)
                {
                    _tcpConfigInProgress = value;
                    OnPropertyChanged("IsConfigInProgress");
                }
            }
        }

        /// <summary>
        /// A new instance each TCP run; ComConnectAsyncCompletedHandler sends it once the
        /// connection is up.
        /// </summary>
        private TLONetConfigProtocol NetConfigProtocol { get; set; }

        /// <summary>
        /// Moved to the UI thread with BeginInvoke. When connected it sends the stored protocol;
        /// when not, it only clears the in-progress flag, and no finished event follows.
        /// </summary>
        private void ComConnectAsyncCompletedHandler(object sender, EventArgs e)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (_comHandler.IsConnected)
                {
                    _comHandler.Transmit(NetConfigProtocol, 1024, false);
                }
                else
                {
                    IsTcpConfigInProgress = false;
                }
            }
            else
            {
                Action<object, EventArgs> action = ComConnectAsyncCompletedHandler;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action, sender, e);
            }
        }

        /// <summary>
        /// Not moved to the UI thread, so it runs on whatever thread raises TransmissionCompleted.
        /// It clears the flag and disconnects before the result is reported.
        /// </summary>
        private void ComTransmissionCompletedHandler(object sender, TransmissionCompletedEventArgs e)
        {
            IsTcpConfigInProgress = false;
            if (_comHandler.IsConnected)
            {
                _comHandler.Disconnect();
            }
            // The result is reported only when the completed protocol is a TLONetConfigProtocol.
            TLONetConfigProtocol protocol = e.ComProtocol as TLONetConfigProtocol;
            if (protocol != null)
            {
                NetConfigResponseHandler(protocol);
            }
        }

        /// <summary>
        /// Defaults to Success. On any other result it logs the error list, then joins each command
        /// and its message on separate lines; two errors give four lines in Error, and the
        /// protocol's result is copied over.
        /// </summary>
        private void NetConfigResponseHandler(TLONetConfigProtocol comProtocol)
        {
            TLOResponseEventArgs responseArgs = new TLOResponseEventArgs();
            responseArgs.Result = TransferResult.Success;
            if (comProtocol.Result != TransferResult.Success)
            {
                List<ComJobCmdError> errList = comProtocol.ErrList;
                DataExporter.StoreComJobError(DataExporter.NET_CONFIG_ERR_LOG_PATH, errList);
                StringBuilder sb = new StringBuilder();
                foreach (ComJobCmdError err in errList)
                {
                    sb.AppendLine(err.Cmd).AppendLine(err.ErrMsg);
                }
                responseArgs.Error = sb.ToString();
                responseArgs.Result = comProtocol.Result;
            }
            OnTcpNetConfigFinished(responseArgs);
        }

        private void OnTcpNetConfigFinished(TLOResponseEventArgs args)
        {
            EventHandler<TLOResponseEventArgs> handler = TcpNetConfigFinished;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Static and shared by all instances; it supplies the localized validation messages from
        /// the App assembly.
        /// </summary>
        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.NetworkConfigDlgRes", typeof(App).Assembly);

    }
}
