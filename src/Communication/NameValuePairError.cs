/*
 * Pairs a NameValuePair with an error message, both fixed by the constructor and read-only
 * afterwards.
 */
namespace TLOEditor.Communication
{
  class NameValuePairError
  {
    public NameValuePair NameValuePair { get; private set; }
    public string ErrMsg { get; private set; }

    public NameValuePairError(NameValuePair nameValuePair, string errMsg)
    {
      NameValuePair = nameValuePair;
      ErrMsg = errMsg;
    }
  }
}
