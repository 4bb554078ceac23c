/*
 * Remembers a window's size and position between runs as per-user settings. The defaults give a
 * window 870 wide and 600 high, with its top-left corner at 100, 100. Values persist only when the
 * inherited Save is called.
 */
using System.Configuration;

namespace TLOEditor.Components.Storage
{
    internal class WndBoundSettings : ApplicationSettingsBase
    {
        [UserScopedSetting(), DefaultSettingValue("870")]
        public double WindowWidth
        {
            get
            {
                return (double)this["WindowWidth"];
            }
            set
            {
                this["WindowWidth"] = (double)value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("600")]
        public double WindowHeight
        {
            get
            {
                return (double)this["WindowHeight"];
            }
            set
            {
                this["WindowHeight"] = (double)value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("100")]
        public double WindowTop
        {
            get
            {
                return (double)this["WindowTop"];
            }
            set
            {
                this["WindowTop"] = (double)value;
            }
        }

        [UserScopedSetting(), DefaultSettingValue("100")]
        public double WindowLeft
        {
            get
            {
                return (double)this["WindowLeft"];
            }
            set
            {
                this["WindowLeft"] = (double)value;
            }
        }
    }
}
