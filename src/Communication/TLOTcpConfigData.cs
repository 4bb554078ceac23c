namespace TLOEditor.Communication
{
  /// <summary>
  /// 
  /// </summary>
  public class TLOTcpConfigData : NetConfigData
  {
    /// <summary>
    /// 
    /// </summary>
    public TLOTcpConfigData()
        : base()
    {
    }
  }
}
