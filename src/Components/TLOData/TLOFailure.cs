/*
 * Holds the Failure block's six message strings, which are written and read as plain name=value
 * pairs; the constructor starts each one as an empty string rather than null.
 */
namespace TLOEditor.Components.TLOData
{
  [TLOProperty("Failure")]
  class TLOFailure
  {
    [TLOProperty]
    public string Message00 { get; set; }

    [TLOProperty]
    public string Message01 { get; set; }

    [TLOProperty]
    public string Message02 { get; set; }

    [TLOProperty]
    public string Message03 { get; set; }

    [TLOProperty]
    public string Message04 { get; set; }

    [TLOProperty]
    public string Message05 { get; set; }

    public TLOFailure()
    {
      Message00 = "";
      Message01 = "";
      Message02 = "";
      Message03 = "";
      Message04 = "";
      Message05 = "";
    }
  }
}
