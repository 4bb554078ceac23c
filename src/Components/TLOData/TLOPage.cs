/*
 * One page of the Pages block. Duration and Suspend are serialized under those names, while
 * Objects has no attribute, so the serializer neither writes it nor matches it when reading.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TLOEditor.Components.TLOData
{
  [TLOProperty("Page")]
  public class TLOPage
  {
    public List<TLOGeometry> Objects { get; set; }

    [TLOProperty("Duration")]
    public int Duration { get; set; }

    [TLOProperty("Suspend")]
    public bool Suspend { get; set; }

    public TLOPage()
    {
      Objects = new List<TLOGeometry>();
    }
  }
}
