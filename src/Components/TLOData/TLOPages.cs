/*
 * Holds the Pages block: a Visible count, a Rotate flag and three fixed pages, P000 to P002. The
 * constructor creates each page so that nested serialization has an object to walk.
 */
namespace TLOEditor.Components.TLOData
{
  [TLOProperty("Pages")]
  public class TLOPages
  {
    [TLOProperty("Visible")]
    public int Visible { get; set; }

    [TLOProperty("Rotate")]
    public bool Rotate { get; set; }

    [TLOProperty("P000")]
    public TLOPage P000 { get; set; }

    [TLOProperty("P001")]
    public TLOPage P001 { get; set; }

    [TLOProperty("P002")]
    public TLOPage P002 { get; set; }

    public TLOPages()
    {
      P000 = new TLOPage();
      P001 = new TLOPage();
      P002 = new TLOPage();
    }
  }
}
