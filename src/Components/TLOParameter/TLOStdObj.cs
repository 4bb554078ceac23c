/*
 * Parameter class tagged "StdObj" with text Kind and Name and integer Color and Width; the
 * constructor starts the strings as empty rather than null and the numbers at zero.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("StdObj")]
    class TLOStdObj
    {
        [TLOParameter("Kind")]
        public string Kind { get; set; }
        
        [TLOParameter("Color", false, true)]
        public int Color { get; set; }

        [TLOParameter("Width")]
        public int Width { get; set; }

        [TLOParameter("Name", true, false)]
        public string Name { get; set; }
        
        public TLOStdObj()
        {
            Kind =  "";
            Color = 0;
            Width = 0;
            Name =  "";
        }

    }
}
