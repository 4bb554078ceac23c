/*
 * Parameter class tagged "Usr" that combines nested Localization, StandardObject and Defaults
 * objects with a page duration and two text settings.
 */
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Usr")]
    class TLOUser
    {
        [TLOParameter("Loc")]
        public TLOLocalization Localization { get; set; }

        [TLOParameter("StdObj")]
        public TLOStdObj StandardObject { get; set; }

        [TLOParameter("Defs")]
        public TLODefs Defaults { get; set; }

        [TLOParameter("PageDuration")]
        public int PageDuration { get; set; }

        [TLOParameter("AutoInput")]
        public string AutoInput { get; set; }

        [TLOParameter("InfoText")]
        public string InfoText { get; set; }

        public TLOUser()
        {
            // The nested objects exist from construction because TLOParameterSerializer sets paths
            // such as "Usr.StdObj.Width" by descending into existing property values.
            Localization = new TLOLocalization();
            StandardObject = new TLOStdObj();
            Defaults = new TLODefs();
            PageDuration = 0;
            AutoInput = "";
            InfoText = "";
        }

    }
}
