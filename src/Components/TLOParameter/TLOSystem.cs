/*
 * Parameter class tagged "Sys" with four scalar settings plus nested Timeouts, Display and Editor
 * objects, so its serialized names look like "Sys.SerialNumber" or "Sys.Timeouts.Ui".
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Sys")]
    class TLOSystem
    {
        [TLOParameter("LoadDefaults")]
        public bool LoadDefaults { get; set; }

        [TLOParameter("SerialNumber")]
        public string SerialNumber { get; set; }

        [TLOParameter("MoreProps")]
        public bool MoreProps { get; set; }

        [TLOParameter("EnableSimCmd")]
        public bool EnableSimCmd { get; set; }

        [TLOParameter("Timeouts")]
        public TLOSysTimeouts Timeouts { get; set; }

        [TLOParameter("Display")]
        public TLOSysDisplay Display { get; set; }

        [TLOParameter("Editor")]
        public TLOSysEditor Editor { get; set; }

        public TLOSystem()
        {
            LoadDefaults = false;
            SerialNumber = "";
            MoreProps = false;
            EnableSimCmd = false;
            // The nested objects are created here because TLOParameterSerializer.SetParameter only
            // descends into existing property values, and Serialize recurses into them.
            Timeouts = new TLOSysTimeouts();
            Display = new TLOSysDisplay();
            Editor = new TLOSysEditor();
        }
    }
}
