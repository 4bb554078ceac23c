/*
 * Holds the display format values, scroll speed and flash speed, as integers with change
 * notification from ViewModelBase. Both setters raise PropertyChanged only on a real change and do
 * no range check, so any int, including zero or a negative value, is accepted. The IDataErrorInfo
 * members return null for every property, and in this class HasError is assigned only by
 * UpdateError, which sets it to false.
 */
using System.ComponentModel;
using TLOEditor.ViewModel;


namespace TLOEditor.Dialogs.ViewModel
{
    /// <summary>
    /// ViewModel class for configuration of display format (scroll speed, flash speed...)
    /// </summary>
    public class FormatSettingsVM : ViewModelBase, IDataErrorInfo
    {
        #region Fields

        private int _scrollSpeed;
        private int _flashSpeed;

        #endregion

        #region Construction / Destruction

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the FormatSettingsVM class.
        /// </summary>
        public FormatSettingsVM()
        {

        }
        #endregion Construction / Destruction

        #region Properties

        //--------------------------------------------------------------------------------
        public bool HasError
        { get; private set; }

        //--------------------------------------------------------------------------------
        public int ScrollSpeed
        {
            get { return _scrollSpeed; }
            set
            {
                // Comparing before assigning keeps bindings from refreshing when the same value is
                // written back.
                if (value != _scrollSpeed)
                {
                    _scrollSpeed = value;
                    OnPropertyChanged("ScrollSpeed");
                }
            }
        }

        //--------------------------------------------------------------------------------
        public int FlashSpeed
        {
            get { return _flashSpeed; }
            set
            {
                if (value != _flashSpeed)
                {
                    _flashSpeed = value;
                    OnPropertyChanged("FlashSpeed");
                }
            }
        }

        #endregion

        #region Events Sub / Pub

        //--------------------------------------------------------------------------------
        public string Error
        {
            get { return null; }
        }

        //--------------------------------------------------------------------------------
        public string this[string name]
        {
            // WPF calls the indexer with the name of the bound property, and every name, including
            // the one checked below, yields null, which WPF treats as valid.
            get
            {
                // validates property
                if (name == "Test")
                {
                    return null;
                }

                return null;
            }
        }

        #endregion Events Sub / Pub

        #region Public Functions
        #endregion Public Functions

        #region Private Functions

        //--------------------------------------------------------------------------------
        private void UpdateError()
        {
            // HasError keeps its default of false, and this method sets the same value again.
            HasError = false;
        } // UpdateError

        #endregion Private Functions

    }
}
