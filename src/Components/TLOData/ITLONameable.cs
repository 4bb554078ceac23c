using System.Resources;

namespace TLOEditor.Components.TLOData
{
    /// <summary>
    /// Provides methods to get and set TLO names from or to storage media.
    /// </summary>
    internal interface ITLONameable
    {
        /// <summary>
        /// Gets ot sets TLO name.
        /// </summary>
        string Name { get; set; }
    }
}
