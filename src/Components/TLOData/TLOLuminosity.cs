/*
 * Holds the Luminosity block nested in Display, with its keys taken from the property names: a
 * Manual value, a Smart flag and the Smin, Smax, Bmin, Bmax and Epsilon integers, all written in
 * decimal.
 */
using System.Windows;
using System.Windows.Controls;

namespace TLOEditor.Components.TLOData
{
  [TLOProperty("Luminosity")]
  public class TLOLuminosity
  {
    [TLOProperty]
    public int Manual { get; set; }

    [TLOProperty]
    public bool Smart { get; set; }

    [TLOProperty]
    public int Smin { get; set; }

    [TLOProperty]
    public int Smax { get; set; }

    [TLOProperty]
    public int Bmin { get; set; }

    [TLOProperty]
    public int Bmax { get; set; }

    [TLOProperty]
    public int Epsilon { get; set; }
  }
}
