/*
 * Defines the editor's fixed set of WPF routed UI commands, all created once in the static
 * constructor and exposed through read-only static properties. The send, toggle, time and date
 * commands take their display text from a resource manager over a language resource set in the App
 * assembly. That text is resolved for the current UI culture at the moment the class is first
 * used. The remaining commands carry fixed English text, and several carry keyboard gestures.
 */
using System.Text;
using System.Windows.Input;

using System.Resources;


namespace TLOEditor.Commands
{
    public static class TLOEditorCommands
    {
        private static RoutedUICommand _infoEasterEgg;

        private static RoutedUICommand _sendData;
        private static RoutedUICommand _readDeviceSettings;
        private static RoutedUICommand _loadText;
        private static RoutedUICommand _saveText;
        private static RoutedUICommand _newText;

        private static RoutedUICommand _toggleFlash;
        private static RoutedUICommand _toggleScroll;

        private static RoutedUICommand _timeShort;
        private static RoutedUICommand _dateShort;


        /// <summary>
        /// Used only inside the static constructor; any lookup failure there surfaces as a
        /// TypeInitializationException on the first access to any member of this class.
        /// </summary>
        private static ResourceManager _res;


        static TLOEditorCommands()
        {
            // The first argument is the resource base name, and typeof(App).Assembly selects the
            // assembly that holds the resources.
            _res = new ResourceManager("TLOEditor.Resources.Language.TLOEditorCommandsRes", typeof(App).Assembly);

            _infoEasterEgg = new RoutedUICommand("InfoEasterEgg", "InfoEasterEgg", typeof(TLOEditorCommands));
            // Ctrl+Shift+S and SaveText's Ctrl+S can coexist because their modifier sets differ.
            _infoEasterEgg.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));

            // The send, toggle, time and date commands look their text up in the resource file.
            _sendData = new RoutedUICommand(_res.GetString("sendDataCmd_Text"), "SendData", typeof(TLOEditorCommands));
            // This text is a fixed English literal, so it stays the same under every UI culture.
            _readDeviceSettings = new RoutedUICommand("read device settings", "ReadSettings", typeof(TLOEditorCommands));

            _loadText = new RoutedUICommand("Load Text", "LoadText", typeof(TLOEditorCommands));
            // The third argument is the display string that menus show next to the command; it
            // does not affect which keys trigger it.
            _loadText.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control, "Ctrl+O"));

            _saveText = new RoutedUICommand("Save Text", "SaveText", typeof(TLOEditorCommands));
            _saveText.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S"));

            _newText = new RoutedUICommand("New Text", "NewText", typeof(TLOEditorCommands));
            _newText.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control, "Ctrl+N"));

            _toggleFlash = new RoutedUICommand(_res.GetString("toggleFlashCmd_Text"), "ToggleFlash", typeof(TLOEditorCommands));
            _toggleScroll = new RoutedUICommand(_res.GetString("toggleScrollCmd_Text"), "ToggleScroll", typeof(TLOEditorCommands));

            _timeShort = new RoutedUICommand(_res.GetString("timeShortCmd_Text"), "TimeShort", typeof(TLOEditorCommands));
            _dateShort = new RoutedUICommand(_res.GetString("dateShortCmd_Text"), "DateShort", typeof(TLOEditorCommands));
        }


        /// <summary>
        /// Each property returns the one instance created in the static constructor, so every
        /// binding and CommandBinding refers to the same command object.
        /// </summary>
        public static RoutedUICommand InfoEasterEgg
        {
            get
            {
                return _infoEasterEgg;
            }
        }

        public static RoutedUICommand SendData
        {
            get
            {
                return _sendData;
            }
        }

        public static RoutedUICommand ReadDeviceSettings
        {
            get
            {
                return _readDeviceSettings;
            }
        }

        public static RoutedUICommand LoadText
        {
            get
            {
                return _loadText;
            }
        }

        public static RoutedUICommand SaveText
        {
            get
            {
                return _saveText;
            }
        }

        public static RoutedUICommand NewText
        {
            get
            {
                return _newText;
            }
        }

        public static RoutedUICommand ToggleFlash
        {
            get
            {
                return _toggleFlash;
            }
        }

        public static RoutedUICommand ToggleScroll
        {
            get
            {
                return _toggleScroll;
            }
        }

        public static RoutedUICommand TimeShort
        {
            get
            {
                return _timeShort;
            }
        }

        public static RoutedUICommand DateShort
        {
            get
            {
                return _dateShort;
            }
        }
    }
}
