/*
 * Data node tagged "Colors" with two integers, Fg and Bg, that TLODataConverter finds by their
 * attribute names.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOData
{
    [TLOProperty("Colors")]
    class TLOColors
    {
        [TLOProperty("Fg", false, true)]
        public int Fg { get; set; }

        [TLOProperty("Bg", false, true)]
        public int Bg { get; set; }

        public TLOColors()
        {
        }
    }
}
