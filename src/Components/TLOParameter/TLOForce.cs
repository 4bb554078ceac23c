/*
 * Holds the two boolean Force flags, Copy and Updt, of the defaults.
 */
namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("Force")]
    class TLOForce
    {
        [TLOParameter("Copy")]
        public bool Copy { get; set; }

        [TLOParameter("Updt")]
        public bool Updt { get; set; }
    }
}
