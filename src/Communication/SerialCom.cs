/*
 * Wraps a serial port as a communication channel. Writes run on a thread-pool thread and report
 * completion through Eot; bytes arriving on the port's receive thread are appended to a locked
 * list and announced through RxData, and Read then takes and empties everything buffered. Connect
 * must run before anything can be received because it allocates the read buffer and opens the
 * port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;

namespace TLOEditor.Communication
{
  class SerialCom : IDisposable, IComChannel
  {
    private bool _disposed;
    private SerialPort _comPort;
    private List<byte> _rxData = new List<byte>();
    private object _syncRxData = new object();
    private string _connectError = "";
    IAsyncResult _arWriteAsync;
    /// <summary>
    /// Scratch buffer for port reads, sized from ReadBuffSize only when Connect runs.
    /// </summary>
    byte[] _rxBuffer;
    int _readBuffSize;
    bool _isBusy;

    public SerialCom()
    {
      _comPort = new SerialPort();
      SetComPortDefaults();
      ReadBuffSize = 1024;
      _comPort.DataReceived += new SerialDataReceivedEventHandler(HandleDataReceived);
    }

    public string PortName { get { return _comPort.PortName; } set { _comPort.PortName = value; } }

    public int BaudRate { get { return _comPort.BaudRate; } set { _comPort.BaudRate = value; } }

    public Parity Parity { get { return _comPort.Parity; } set { _comPort.Parity = value; } }

    public int DataBits { get { return _comPort.DataBits; } set { _comPort.DataBits = value; } }

    public StopBits StopBits { get { return _comPort.StopBits; } set { _comPort.StopBits = value; } }

    public Handshake Handshake { get { return _comPort.Handshake; } set { _comPort.Handshake = value; } }

    public bool RtsEnable { get { return _comPort.RtsEnable; } set { _comPort.RtsEnable = value; } }

    public int ReadTimeout { get { return _comPort.ReadTimeout; } set { _comPort.ReadTimeout = value; } }

    public int WriteTimeout { get { return _comPort.WriteTimeout; } set { _comPort.WriteTimeout = value; } }

    public int ReadBuffSize
    {
      get { return _readBuffSize; }
      set
      {
        // Zero or negative sizes are rejected; a new size is used only after the next Connect
        // allocates the buffer.
        if (value < 1) { throw new ArgumentOutOfRangeException("ReadBuffSize"); }
        _readBuffSize = value;
      }
    } //ReadBuffSize

    public void Dispose() { Dispose(true); }

    private void Dispose(bool disposing)
    {
      // Only an open port is closed, and only then is _disposed set, so Close on a port that is
      // not open leaves the flag clear.
      if (!_disposed && disposing)
      {
        // Close down the connection
        if (_comPort != null && _comPort.IsOpen)
        {
          _comPort.Close();
          _disposed = true;
        }
      }
    }

    public void Close() { Dispose(true); }

    public bool IsConnected 
    {
      get { return _comPort.IsOpen; }
    } //IsConnected

    public bool Connect()
    {
      _disposed = false;
      _rxBuffer = new byte[ReadBuffSize];
      ClearRxData();

      try
      {
        // Open failures of the three caught kinds are stored in ConnectError and reported as
        // false; any other exception type propagates.
        _comPort.Open();
        _connectError = "";
        return true;
      }
      catch(System.UnauthorizedAccessException e)
      {
        _connectError = e.Message;
        return false;
      }
      catch (System.IO.IOException e)
      {
        _connectError = e.Message;
        return false;
      }
      catch (InvalidOperationException e)
      {
        _connectError = e.Message;
        return false;
      }
    } //Connect

    public void Disconnect() { Close(); }

    public void TransmitAsync(byte[] buffer, int offset, int count)
    {
      if (buffer == null) { throw new ArgumentNullException("buffer"); }
      if (offset < 0) { throw new ArgumentOutOfRangeException("offset < 0"); }
      if (count < 0) { throw new ArgumentOutOfRangeException("count < 0"); }
      // Example: a 6-byte buffer with offset 2 and count 5 is rejected because 2 + 5 = 7 exceeds
      // 6.
      if ((offset + count) > buffer.Length) { throw new ArgumentException("offset + count > buffer.Length"); }

      // A closed port is reported through Eot as a failure on the calling thread rather than by an
      // exception.
      if (!IsConnected)
      {
        ComResultEventArgs ea = new ComResultEventArgs(false, "Not Connected");
        OnEot(ea);
        return;
      }

      // Blocks until the previous write has finished, so writes do not overlap; on the first call
      // there is no earlier handle to wait on.
      if (_arWriteAsync != null)
      {
        _arWriteAsync.AsyncWaitHandle.WaitOne();
      }

      WriteAsync(buffer, offset, count);
    } //TransmitAsync

    public bool IsBusy { get { return _isBusy; } }

    public string Description { get { return PortName; } }

    public string ConnectError { get { return _connectError; } }

    public event EventHandler<ComResultEventArgs> Eot;

    public event EventHandler<EventArgs> RxData;

    public event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;

    /// <summary>
    /// Returns the receive data in buffer and clears the receive buffer thereafter.
    /// </summary>
    /// <returns>The received data in the internal receive buffer</returns>
    public byte[] Read() { return ReadRxData(); }

    public void ClearReadBuffer() { ClearRxData(); }

    public void DiscardBuffers()
    {
      _comPort.DiscardInBuffer();
      _comPort.DiscardOutBuffer();
    }

    #region Serial methods

    private delegate void AsyncWriteCaller(byte[] buffer, int offset, int count);

    private void WriteAsync(byte[] buffer, int offset, int count)
    {
      _isBusy = true;
      // SerialPort.Write is synchronous, so it runs through the delegate's BeginInvoke on a
      // thread-pool thread; the delegate is passed as the async state so the callback can call
      // EndInvoke on it.
      AsyncWriteCaller w = new AsyncWriteCaller(_comPort.Write);
      _arWriteAsync = w.BeginInvoke(buffer, offset, count, WriteAsyncDone, w);
    } //WriteAsync


    private void WriteAsyncDone(IAsyncResult ar)
    {
      try
      {
        AsyncWriteCaller w = (AsyncWriteCaller)ar.AsyncState;
        ComResultEventArgs ea;

        try
        {
          // EndInvoke rethrows any exception from the write, which becomes a failure result
          // carrying its message.
          _isBusy = false;
          w.EndInvoke(ar);
          ea = new ComResultEventArgs(true, "");
        }
        catch (Exception ex)
        {
          ea = new ComResultEventArgs(false, ex.Message);
        }

        OnEot(ea);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    } //WriteAsyncDone

    private void HandleDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      int count = -1;
      // A TimeoutException ends the handler without raising RxData; chunks already added stay in
      // the list for the next Read.
      try
      {
        // Reads chunks of at most the buffer length until the driver reports nothing pending, then
        // raises RxData once for all of them.
        while (_comPort.BytesToRead != 0)
        {
          count = _comPort.Read(_rxBuffer, 0, _rxBuffer.Length);
          AddRxData(_rxBuffer, count);
        }

        OnRxData();  
      }
      catch (TimeoutException)
      {
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    private void SetComPortDefaults()
    {
      Parity = Parity.None;
      DataBits = 8;
      StopBits = StopBits.One;
      Handshake = Handshake.None;
      RtsEnable = true;
      ReadTimeout = SerialPort.InfiniteTimeout;
      WriteTimeout = SerialPort.InfiniteTimeout;
    } //SetComPortDefaults

    #endregion


    #region Rx data buffer

    private void AddRxData(byte[] buffer, int count)
    {
      lock (_syncRxData)
      {
        byte[] data = new byte[count];
        Array.Copy(buffer, data, count);
        _rxData.AddRange(data);
      }
    } //AddRxData

    private void ClearRxData()
    {
      lock (_syncRxData)
      {
        _rxData.Clear();
      }
    } //ClearRxData

    /// <summary>
    /// Copying and clearing under one lock means bytes added by the receive thread land either in
    /// this result or in the next, never lost between the two.
    /// </summary>
    private byte[] ReadRxData()
    {
      lock (_syncRxData)
      {
        byte[] copy = _rxData.ToArray();
        _rxData.Clear();
        return copy;
      }
    } //ReadRxData

    #endregion


    private void OnEot(ComResultEventArgs e)
    {
      if (e == null) { throw new ArgumentNullException("e"); }
      // The handler list is read once into a local, so a handler removed on another thread between
      // the null check and the call cannot cause a null invocation.
      EventHandler<ComResultEventArgs> eot = Eot;
      if (eot != null) { eot(this, e); }
    } //OnEot

    private void OnRxData()
    {
      EventHandler<EventArgs> rxData = RxData;
      if (rxData != null) { rxData(this, EventArgs.Empty); }
    } //OnRxData
  }
}
