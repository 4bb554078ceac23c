/*
 * Defines OK and Cancel as shared routed UI commands for dialogs. The static constructor reads
 * their display texts from the DialogCommandsRes resources in the TLOEditor assembly the first
 * time the class is used. The texts are resolved once, with the UI culture in effect at that
 * moment, and a later culture change does not update them.
 */
using System.Windows.Input;

namespace DispManager.Commands
{
    public static class DialogCommands
    {
        private static RoutedUICommand _ok;
        private static RoutedUICommand _cancel;
        private static System.Resources.ResourceManager _res;

        static DialogCommands()
        {
            // GetString returns null when a key is missing, and the command text would then be
            // null.
            _res = new System.Resources.ResourceManager("TLOEditor.Resources.Language.DialogCommandsRes", typeof(TLOEditor.App).Assembly);

            _ok = new RoutedUICommand(
                    _res.GetString("ok_Text"),
                    "OK",
                    typeof(DialogCommands)
                    );

            _cancel = new RoutedUICommand(
                    _res.GetString("cancel_Text"),
                    "Cancel",
                    typeof(DialogCommands)
                    );
        }

        /// <summary>
        /// OK Command.
        /// </summary>
        public static RoutedUICommand Ok
        {
            get
            {
                return _ok;
            }
        }

        /// <summary>
        /// Cancel Command.
        /// </summary>
        public static RoutedUICommand Cancel
        {
            get
            {
                return _cancel;
            }
        }
    }
}
