/*
 * Wraps a DeviceData for display in a list and adds an IsSelected flag, which raises
 * PropertyChanged through ViewModelBase only when its value actually changes. The wrapped device
 * is set in the constructor and cannot be replaced afterwards, because its setter is private.
 */
using TLOEditor.ViewModel;

namespace TLOEditor.Dialogs.ViewModel
{
    public class DeviceItem : ViewModelBase
    {
        #region Fields

        private bool _isSelected;

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        public DeviceItem(DeviceData deviceData)
        {
            DeviceData = deviceData;
        }

        #endregion

        #region Properties

        //--------------------------------------------------------------------------------
        public DeviceData DeviceData { get; private set; }

        //--------------------------------------------------------------------------------
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion
    }
}
