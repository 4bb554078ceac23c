/*
 * Event arguments that carry one DeviceData to a handler; SearchDispDlg's
 * ConfigItemNetworkEventHandler reads DeviceItem to choose which configuration dialog to open.
 */
using System;

namespace TLOEditor.Dialogs.ViewModel
{
    public class DeviceDataEventArgs : EventArgs
    {
        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public DeviceDataEventArgs(DeviceData item)
        {
            DeviceItem = item;
        } // DeviceDataEventArgs
        #endregion

        #region Properties

        //--------------------------------------------------------------------------------
        public DeviceData DeviceItem { get; private set; }

        #endregion
    }
}
