using System;

namespace TLOEditor.Communication
{
  /// <summary>
  /// This class is the return information from a serial scan. The port name and the baudrate
  /// are the parameters used to find the device and the info and version strings from the 
  /// root.info and root.version responses of the device.
  /// </summary>
  [Serializable]
  public class SerialScanData
  {
    /// <summary>
    /// Gets or sets the name of the used serial com port.
    /// </summary>
    /// <value>The name of the com port.</value>
    public string ComPort { get; set; }
    /// <summary>
    /// Gets or sets the baudrate.
    /// </summary>
    /// <value>The baudrate</value>
    public int Baudrate { get; set; }
    /// <summary>
    /// Gets or sets the version string. (root.version in device)
    /// </summary>
    /// <value>The version.</value>
    public string Version { get; set; }
    /// <summary>
    /// Gets or sets the info string. (root.info in device)
    /// </summary>
    /// <value>The info.</value>
    public string Info { get; set; }
  } //SerialScanData
}
