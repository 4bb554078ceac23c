using System;
using System.Collections.Generic;

namespace TLOEditor.Communication
{
  /// <summary>
  /// Completes a response as soon as any one of several end-of-transmission patterns is found; the
  /// pattern that matched is kept in DetectedEot.
  /// </summary>
  public class MultiEotResponseComJob : ComJob
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiEotResponseComJob" /> class.
    /// </summary>
    /// <param name="data">The request data</param>
    public MultiEotResponseComJob(byte[] data) : base(data) { }

    /// <summary>
    /// One search start per pattern, so bytes already searched are not searched again on the next
    /// call. Sized on the first check, so patterns added later are not searched.
    /// </summary>
    private int[] _startIndex;

    public List<byte[]> ResponseMultiEot
    {
      get { return _responseMultiEot; }
      set
      {
        if (value == null) { throw new ArgumentNullException("ResponseMultiEot"); }
        _responseMultiEot = value;
      }
    } //ResponseMultiEot
    private List<byte[]> _responseMultiEot = new List<byte[]>();

    /// <summary>
    /// Gets or sets the eot pattern detected at the end of the response.
    /// </summary>
    /// <value>The eot pattern detected.</value>
    public byte[] DetectedEot
    {
      get { return _detectedEot;}
      set
      {
        _detectedEot = new byte[value.Length];
        Array.Copy(value, _detectedEot, value.Length);
      }
    } //DetectedEot
    private byte[] _detectedEot = new byte[0];

    /// <summary>
    /// Checks whether a valid response from the remote station has been detected and 
    /// terminates the transmission process.  At least the end of transmission pattern 
    /// needs to be detected to complete duplex transmission.
    /// </summary>
    /// <returns>True, if a valid response from the remote station is detected.</returns>
    public override bool CheckResponseComplete()
    {
      // Sized from ResponseMultiEot on first use; ClearResponse only zeroes it and never resizes
      // it.
      if (_startIndex == null)
      {
        _startIndex = new int[ResponseMultiEot.Count];
      }

      byte[] rxData = Response;

      for (int i = 0; i < _startIndex.Length; i++)
      {
        byte[] eot = ResponseMultiEot[i];
        int start = _startIndex[i];

        // Patterns are tried in list order, so when two of them match, the earlier one in the list
        // wins.
        int index = FindIndex(rxData, start, eot);

        if (index < 0)
        {
          // The next search starts far enough back that a pattern split across two receives is
          // still found. Example: 10 bytes received and a 3-byte pattern give a start of 7.
          start = rxData.Length - eot.Length;
          start = start < rxData.Length ? start : rxData.Length - 1;
          // A start of zero or below, when fewer bytes than the pattern have arrived, leaves the
          // stored start as it is.
          if (start > 0)
          {
            _startIndex[i] = start;
          }
        }
        else
        {
          DetectedEot = eot;
          // Bytes after the matched pattern are dropped, so the response ends exactly on the
          // pattern.
          TrimResponse(index + eot.Length);
          return true;
        }
      }
      return false;
    } //CheckResponseComplete

    /// <summary>
    /// Clears the Response property.
    /// </summary>
    public override void ClearResponse()
    {
      base.ClearResponse();
      // Starts are reset to zero so the next response is searched from its beginning.
      if (_startIndex != null)
      {
        Array.Clear(_startIndex, 0, _startIndex.Length);
      }
    }

    /// <summary>
    /// Searches for the byte sequence toSearch in buffer, beginning at startIndex, and returns 
    /// the index of its first occurrence.
    /// </summary>
    /// <param name="buffer">The buffer to search.</param>
    /// <param name="startIndex">The index in buffer where the search starts.</param>
    /// <param name="toSearch">The byte sequence to locate.</param>
    /// <returns>
    /// -1 if the sequence is not found; the length of buffer if toSearch is empty; otherwise, 
    /// the zero-based index of the first occurrence of the sequence in buffer.
    /// </returns>
    /// <exception cref="T:System.ArgumentNullException">
    /// buffer is null. -or- toSearch is null.
    /// </exception>
    /// <exception cref="T:System.ArgumentException">
    /// startIndex is less than zero.
    /// </exception>
    private int FindIndex(byte[] buffer, int startIndex, byte[] toSearch)
    {
      if (buffer == null) { throw new ArgumentNullException("buffer"); }
      if (toSearch == null) { throw new ArgumentNullException("toSearch"); }
      if (startIndex < 0) { throw new ArgumentException("startIndex <0"); }

      // An empty pattern counts as found at the end of the buffer.
      if (toSearch.Length == 0) { return buffer.Length; }
      if (buffer.Length - startIndex < toSearch.Length) { return -1; }

      int firstToken = startIndex - 1;
      int searchPos = 0;
      // On a mismatch the search restarts one byte after the candidate, in this loop.
      while (searchPos < toSearch.Length)
      {
        firstToken = Array.FindIndex(buffer, firstToken + 1, elem => elem == toSearch[0]);
        if (firstToken < 0) { return -1; }

        // A first byte that matches too near the end cannot hold the whole pattern.
        if (buffer.Length - firstToken < toSearch.Length) { return -1; }

        int currentPos = firstToken;
        for (searchPos = 0; searchPos < toSearch.Length; searchPos++, currentPos++)
        {
          if (buffer[currentPos] != toSearch[searchPos]) { break; }
        }
      }
      return firstToken;
    } //FindIndex

    /// <summary>
    /// Trims the response.
    /// </summary>
    /// <param name="length">The length.</param>
    private void TrimResponse(int length)
    {
      byte[] response = Response;
      // Nothing is done when the response is already no longer than length.
      if (response.Length > length)
      {
        byte[] trimmed = new byte[length];
        Array.Copy(response, trimmed, length);
        ClearResponse();
        AddToResponse(trimmed);
      }
    } //TrimResponse
  }
}
