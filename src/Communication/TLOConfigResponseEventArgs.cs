using TLOEditor.Communication.Scanner;

namespace TLOEditor.Communication
{
  /// <summary>
  /// Reply to a configuration request; IpAddr comes from the sender address and MacAddr from Mac.
  /// </summary>
  public class TLOConfigResponseEventArgs : UdpResponseEventArgs
  {
    /// <summary>
    /// Gets or sets the command (request id string containing IF1 to IF4)
    /// </summary>
    /// <value>The command.</value>
    public string Command { get; set; }
    /// <summary>
    /// Gets or sets the mac address of the device.
    /// </summary>
    /// <value>The mac.</value>
    public string Mac { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [success].
    /// </summary>
    /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
    public bool Success { get; set; }
    /// <summary>
    /// Gets the IP address.
    /// </summary>
    /// <value>The IP address.</value>
    public override string IpAddr { get { return RemoteIpAddr; } }
    /// <summary>
    /// Gets the mac addr.
    /// </summary>
    /// <value>The mac addr.</value>
    public override string MacAddr { get { return Mac; } }
  }
}
