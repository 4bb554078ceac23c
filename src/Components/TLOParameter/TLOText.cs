/*
 * Parameter class tagged "Text" with two strings, Invalid and Generic, whose property tags are
 * "Inv" and "Gen"; both start empty.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Text")]
    class TLOText
    {
        [TLOParameter("Inv", true, false)]
        public string Invalid { get; set; }

        [TLOParameter("Gen", true, false)]
        public string Generic { get; set; }
        
        public TLOText()
        {
            Invalid = "";
            Generic = "";
        }

    }
}
