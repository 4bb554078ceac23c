namespace TLOEditor.Communication
{
  /// <summary>
  /// A request that sends data and expects no reply.
  /// </summary>
  class NoResponseComJob : ComJob
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NoResponseComJob" /> class.
    /// </summary>
    /// <param name="data">The request data</param>
    public NoResponseComJob(byte[] data) : base(data) 
    {
      // A zero response timeout means no reply is waited for.
      ResponseToutms = 0;
    }

    /// <summary>
    /// Always true. Not used here.
    /// </summary>
    /// <returns>True</returns>
    public override bool CheckResponseComplete()
    {
      // Since no reply is expected, the job is complete as soon as it is sent.
      return true;
    } //CheckResponseComplete
  }
}
