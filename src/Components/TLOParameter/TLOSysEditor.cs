/*
 * Parameter class tagged "Editor" with three booleans, Enable, Output and Echo, left false by the
 * empty constructor.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Editor")]
    class TLOSysEditor
    {
        [TLOParameter("Enable")]
        public bool Enable { get; set; }

        [TLOParameter("Output")]
        public bool Output { get; set; }

        [TLOParameter("Echo")]
        public bool Echo { get; set; }

        public TLOSysEditor()
        {
        }

    }
}
