namespace TLOEditor.CmdHandler
{
    /// <summary>
    /// Provides properties, methods and events to handle text selections.
    /// </summary>
    internal interface ITextEdit
    {
        /// <summary>
        /// Gets or sets a value indicating whether the text contents is flashing (blinks).
        /// </summary>
        bool TextFlashing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text contents is scrolling.
        /// </summary>
        bool TextScrolling { get; set; }

        /// <summary>
        /// Gets or sets the text contents.
        /// </summary>
        string Text { get; set; }
    }
}
