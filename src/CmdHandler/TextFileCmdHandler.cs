using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Resources;

using Microsoft.Win32;

using TLOEditor.Commands;
using TLOEditor.Components.Storage;
using TLOEditor.Components.Helper;

namespace TLOEditor.CmdHandler
{
    /// <summary>
    /// Implementation of ICommandHandler interface for
    /// Load, Save and New text commands.
    /// </summary>
    internal class TextFileCmdHandler
    {
        #region Construction

        /// <summary>
        /// Initializes the TextFileCmdHandler class.
        /// </summary>
        public TextFileCmdHandler()
        {
            // wire command bindings
            _loadCmdBinding = new CommandBinding(TLOEditorCommands.LoadText, HandleLoadTextExecuted, HandleLoadTextCanExecute);
            // Each binding is created once here and reused, so adding bindings to several elements
            // shares the same handlers and the same TextInfoHandler.
            _saveCmdBinding = new CommandBinding(TLOEditorCommands.SaveText, HandleSaveTextExecuted, HandleSaveTextCanExecute);
            _newCmdBinding = new CommandBinding(TLOEditorCommands.NewText, HandleNewTextExecuted, HandleNewTextCanExecute);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ITextInfo interface.
        /// </summary>
        public ITextInfo TextInfoHandler { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the command bindings to the element specified by the argument.
        /// </summary>
        /// <param name="cmdBindingElement">UI element to add the command bindings.</param>
        public void AddCommandBindings(UIElement cmdBindingElement)
        {
            // check arguments
            if (cmdBindingElement == null) { throw new ArgumentNullException("cmdBindingElement"); }

            // wire up event bindings
            cmdBindingElement.CommandBindings.Add(_loadCmdBinding);
            // All three commands are added together, so an element gets none of them without the
            // others.
            cmdBindingElement.CommandBindings.Add(_saveCmdBinding);
            cmdBindingElement.CommandBindings.Add(_newCmdBinding);
        }

        // event handler methods
        private void HandleLoadTextCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // enable this command only if reference to text edit element exists
            if (TextInfoHandler != null) { e.CanExecute = true; }
        }
        /// <summary>
        /// Cancelling the save prompt aborts the load before any dialog is shown, and the current
        /// text stays untouched.
        /// </summary>
        private void HandleLoadTextExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // save existing changes?
            if (SaveChanges() == false) { return; }

            // show open file dialog, check for valid file name
            OpenFileDialog ofd = new OpenFileDialog();
            // The same filter is used for open and save, so only files the storage format accepts
            // are offered.
            ofd.Filter = MyFiles.TextFileFilter;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (ofd.ShowDialog() == true)
            {
                // load text, display element name from file name
                LoadText(ofd.FileName);
            }
        }
        /// <summary>
        /// CanExecute defaults to false, so without a TextInfoHandler the command stays disabled
        /// and the Executed handlers never meet a null reference.
        /// </summary>
        private void HandleSaveTextCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // enable this command only if reference to text edit element exists
            if (TextInfoHandler != null) { e.CanExecute = true; }
        }
        /// <summary>
        /// An empty Path marks text that was never opened or saved, so it has no target file and
        /// Save falls back to Save As.
        /// </summary>
        private void HandleSaveTextExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // has already text been opened/saved?
            if (TextInfoHandler.TextInfoEx.Path != string.Empty)
            {
                // save text
                SaveText(TextInfoHandler.TextInfoEx, TextInfoHandler.TextInfoEx.Path);
            }
            else
            {
                // no file path, save it as...
                SaveTextAs();
            }
        }
        /// <summary>
        /// Same enabling rule as load and save, and it guards the TextInfoHandler dereference in
        /// HandleNewTextExecuted.
        /// </summary>
        private void HandleNewTextCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // enable this command only if reference to text edit element exists
            if (TextInfoHandler != null) { e.CanExecute = true; }
        }
        /// <summary>
        /// Replacing TextInfoEx after SaveChanges returned true either saves or deliberately drops
        /// the old edits.
        /// </summary>
        private void HandleNewTextExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // save existing changes?
            if (SaveChanges() == false) { return; }

            // create empty text
            TextInfoHandler.TextInfoEx = new TextInfoEx();
        }

        /// <summary>
        /// Saves changes made, if any, to text.
        /// </summary>
        /// <returns>True if operation successful, false if operation canceled.</returns>
        private bool SaveChanges()
        {
            // text modified?
            if (TextInfoHandler.TextInfoEx.Modified == true)
            {
                // determine text name, if a path was specified use it instead
                string textName = (TextInfoHandler.TextInfoEx.Path != string.Empty) ? TextInfoHandler.TextInfoEx.Path : _res.GetString("msgUnknown");

                // ask whether to save changes
                MessageBoxResult result = MessageBox.Show(String.Format(_res.GetString("msgSaveChanges"), textName), App.Resx.GetString("appName"), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                // Cancel is the only answer that stops the caller, and the text stays modified.
                if (result == MessageBoxResult.Cancel) { // exit
                    return false;
                }
                // Answering No falls through to return true, so the changes are discarded by the
                // caller's next step.
                if (result == MessageBoxResult.Yes)
                {
                    // has it a path?
                    if (TextInfoHandler.TextInfoEx.Path != string.Empty)
                    {
                        // exit
                        return SaveText(TextInfoHandler.TextInfoEx, TextInfoHandler.TextInfoEx.Path);
                    }
                    else
                    {
                        // exit
                        return SaveTextAs();
                    }
                }
                // exit
                return true;
            }
            // exit
            return true;
        }

        /// <summary>
        /// Saves the text specified by the text info object and file path specified by the arguments.
        /// </summary>
        /// <param name="textInfoEx">Object containing text and related properties to save.</param>
        /// <param name="path">File path of text.</param>
        /// <returns>True if operation successful, false if operation canceled.</returns>
        private bool SaveText(TextInfoEx textInfoEx, string path)
        {
            // check arguments
            if (textInfoEx == null) { throw new ArgumentNullException("textInfo"); }
            // An empty path passes this check and is left to the storage class to reject.
            if (path == null) { throw new ArgumentNullException("path"); }

            // save text
            TextInfoStorage textInfoStorage = new TextInfoStorage();
            // On failure Modified stays set, so a later prompt still offers to save the text.
            if (textInfoStorage.Store(path, textInfoEx.TextInfo) == false)
            {
                // show error message
                MessageBox.Show(textInfoStorage.Error, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
                // exit
                return false;
            }
            // unmark edit window
            textInfoEx.Modified = false;
            // copy Text Info Ex object to Text Edit window to update properties
            TextInfoHandler.TextInfoEx = textInfoEx;
            // exit
            return true;
        }

        /// <summary>
        /// Saves the element with a different name.
        /// </summary>
        /// <returns>True if operation successful, false if operation canceled.</returns>
        private bool SaveTextAs()
        {
            // navigate to display path, set file name
            SaveFileDialog sfd = new SaveFileDialog();
            // The dialog opens without a preset folder or file name.
            sfd.Filter = MyFiles.TextFileFilter;
            // show save file dialog, check for valid file name
            if (sfd.ShowDialog() == true)
            {
                // get text info ex object
                TextInfoEx textInfoEx = TextInfoHandler.TextInfoEx;
                // store text
                bool result = SaveText(textInfoEx, sfd.FileName);
                // Path is set only after a successful store, so a failed Save As keeps the old
                // path, or the empty one that routes the next Save back here.
                if (result == true)
                {
                    // set new path
                    textInfoEx.Path = sfd.FileName;
                    //unmark edit window
                    textInfoEx.Modified = false;
                    // copy Text Info Ex object to Text Edit window to update properties
                    TextInfoHandler.TextInfoEx = textInfoEx;
                }
                // exit
                return result;
            }
            // exit
            return false;
        }

        /// <summary>
        /// Loads the text from source specified by the path argument.
        /// </summary>
        /// <param name="path">Path to text resource.</param>
        private bool LoadText(string path)
        {
            // check arguments
            if (path == null) { throw new ArgumentNullException("path"); }

            // load text
            TextInfo textInfo;
            // A new storage object per call keeps Error tied to this load only.
            TextInfoStorage textInfoStorage = new TextInfoStorage();
            // On failure the current text is kept as it is, even though SaveChanges may already
            // have run and saved it.
            if (textInfoStorage.Load(path, out textInfo) == false)
            {
                // show error message
                MessageBox.Show(textInfoStorage.Error, App.Resx.GetString("appName"), MessageBoxButton.OK, MessageBoxImage.Error);
                // exit
                return false;
            }
            // create text info ex object
            TextInfoEx textInfoEx = new TextInfoEx(textInfo);
            // save path
            textInfoEx.Path = path;
            // pass text info ex object to text edit ui element
            TextInfoHandler.TextInfoEx = textInfoEx;
            // exit
            return true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// These fields are assigned only in the constructor.
        /// </summary>
        private CommandBinding _loadCmdBinding; // load command binding
        private CommandBinding _saveCmdBinding; // save command binding
        private CommandBinding _newCmdBinding;  // new command binding

        // resource manager for Language-strings
        private static ResourceManager _res = new ResourceManager("TLOEditor.Resources.Language.MainWindowRes", typeof(App).Assembly);

        #endregion
    }
}
