namespace TLOEditor.Components.TLOParameter
{
    /// <summary>
    /// Default settings of the user objects, for example Cfg.Usr.Defs.Align or
    /// Cfg.Usr.Defs.Number.Text.Inv.
    /// </summary>
    [TLOParameter("Defs")]
    class TLODefs
    {
        [TLOParameter("Align")]
        public string Align { get; set; }

        [TLOParameter("Force")]
        public TLOForce Force { get; set; }

        [TLOParameter("Number")]
        public TLONumber Number { get; set; }

        [TLOParameter("String")]
        public TLOString String { get; set; }

        /// <summary>
        /// Nested objects must exist before SetParameter descends into them.
        /// </summary>
        public TLODefs()
        {
            Align = "";
            Force = new TLOForce();
            Number = new TLONumber();
            String = new TLOString();
        }
    }
}
