/*
 * Holds the Display block's fields: a nested Luminosity object, which the constructor creates so
 * it starts non-null, and two flags.
 */
using System.Windows;
using System.Windows.Controls;

namespace TLOEditor.Components.TLOData
{
  [TLOProperty("Display")]
  public class TLODisplay
  {
    [TLOProperty]
    public TLOLuminosity Luminosity { get; set; }

    [TLOProperty]
    public bool Test { get; set; }

    [TLOProperty]
    public bool Enable { get; set; }

    public TLODisplay()
    {
      Luminosity = new TLOLuminosity();
    }
  }
}
