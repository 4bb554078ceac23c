/*
 * Position, width and page shared by layout elements; none of them carries a serializer attribute.
 */
using System.Windows.Controls;

namespace TLOEditor.Components.TLOData
{
  public class TLOGeometry
  {
    public int X0 { get; set; }

    public int Width { get; set; }

    public int Page { get; set; }
  }
}
