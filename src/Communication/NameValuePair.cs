/*
 * Holds one name and value string pair, both starting empty.
 */
namespace TLOEditor.Communication
{
  public class NameValuePair
  {
    public string Name { get; set; }
    public string Value { get; set; }

    public NameValuePair() : base() { Name = ""; Value = ""; }
  }
}
