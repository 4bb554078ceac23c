namespace TLOEditor.Communication
{
  public abstract class NetConfigData
  {
    private readonly string IP_NONE = "0.0.0.0";

    public NetConfigData()
    {
      SetWlanDefaults();
      SetEthDefaults();

      // Initialize not from config request data.
      MacAddr = "";
      Interface = ConfigInterface.ALL;
      ConfigIp = "";
    }

    //  Wlan

    public IP_MODE WlanMode { get; set; }
    public string WlanDns1 { get; set; }
    public string WlanDns2 { get; set; }
    public string WlanGateway { get; set; }
    public string WlanNetmask { get; set; }
    public string WlanIP { get; set; }
    public string WlanPassphrase { get; set; }
    public string WlanSSID { get; set; }

    //  Eth

    public IP_MODE EthMode { get; set; }
    public string EthDns1 { get; set; }
    public string EthDns2 { get; set; }
    public string EthGateway { get; set; }
    public string EthNetmask { get; set; }
    public string EthIP { get; set; }

    /// <summary>
    /// HostName and Alias are not set by the constructor and start as null.
    /// </summary>
    public string HostName { get; set; }
    public string Alias { get; set; }

    //  Interface not from config request data

    public string MacAddr { get; set; }
    public ConfigInterface Interface { get; set; }
    public string ConfigIp { get; set; }

    private void SetEthDefaults()
    {
      EthMode = IP_MODE.STATIC;
      EthDns1 = IP_NONE;
      EthDns2 = IP_NONE;
      EthGateway = IP_NONE;
      EthNetmask = IP_NONE;
      EthIP = IP_NONE;
    } //SetEthDefaults

    private void SetWlanDefaults()
    {
      WlanMode = IP_MODE.STATIC;
      WlanDns1 = IP_NONE;
      WlanDns2 = IP_NONE;
      WlanGateway = IP_NONE;
      WlanNetmask = IP_NONE;
      WlanIP = IP_NONE;
      WlanPassphrase = "";
      WlanSSID = "";
    } //SetWlanDefaults

    /// <summary>
    /// STATIC is 0 and DHCP is 1; both interfaces default to STATIC.
    /// </summary>
    public enum IP_MODE
    {
      STATIC = 0,
      DHCP
    }

    /// <summary>
    /// ETH is 0, WLAN 1 and ALL 2; the constructor picks ALL.
    /// </summary>
    public enum ConfigInterface
    {
      ETH = 0,
      WLAN,
      ALL
    }
  }
}
