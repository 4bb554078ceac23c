/*
 * Parameter class tagged "Timeouts" with integers Ui and Ed, zeroed by the constructor and nested
 * under TLOSystem.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Timeouts")]
    class TLOSysTimeouts
    {
        [TLOParameter("Ui")]
        public int Ui { get; set; }

        [TLOParameter("Ed")]
        public int Ed { get; set; }

        public TLOSysTimeouts()
        {
            Ui = 0;
            Ed = 0;
        }
    }
}
