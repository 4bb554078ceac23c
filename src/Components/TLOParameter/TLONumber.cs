namespace TLOEditor.Components.TLOParameter
{
    /// <summary>
    /// Defaults of number objects; Text holds the texts shown for invalid and generic values.
    /// </summary>
    [TLOParameter("Number")]
    class TLONumber
    {
        [TLOParameter("Value", true, false)]
        public string Value { get; set; }

        [TLOParameter("Digits")]
        public int Digits { get; set; }

        [TLOParameter("Length")]
        public int Length { get; set; }

        [TLOParameter("Sign")]
        public bool Sign { get; set; }

        [TLOParameter("Text")]
        public TLOText Text { get; set; }

        public TLONumber()
        {
            Value = "";
            Text = new TLOText();
        }
    }
}
