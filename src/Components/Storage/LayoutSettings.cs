/*
 * Remembers the zoom factor between runs as a per-user setting, defaulting to 1.0 when none is
 * saved.
 */
using System.Configuration;

namespace TLOEditor.Components.Storage
{
    internal class LayoutSettings : ApplicationSettingsBase
    {
        [UserScopedSetting(), DefaultSettingValue("1.0")]
        public double Zoom
        {
            get
            {
                return (double)this["Zoom"];
            }
            set
            {
                this["Zoom"] = (double)value;
            }
        }
    }
}
