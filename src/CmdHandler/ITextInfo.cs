using TLOEditor.Components.Storage;

namespace TLOEditor.CmdHandler
{
    /// <summary>
    /// Provides the extended text info.
    /// </summary>
    internal interface ITextInfo
    {
        /// <summary>
        /// Gets or sets the extended text info.
        /// </summary>
        TextInfoEx TextInfoEx { get; set; }
    }
}
