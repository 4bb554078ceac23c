/*
 * Wraps a TCP client connection as a communication channel. Connect blocks until the socket
 * connects, then keeps one asynchronous read pending: each completed read copies its bytes into a
 * locked list, raises RxData and starts the next, until the peer closes or the stream fails, which
 * closes the channel and raises ClosedByRemoteStation. Writes use BeginWrite and report through
 * Eot; Read takes and empties the buffered bytes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace TLOEditor.Communication
{
  class TcpCom : IDisposable, IComChannel
  {
    /// <summary>
    /// Defaults used until HostName and Port are set: the local loopback address on port 8000.
    /// </summary>
    private static readonly int DEF_PORT = 8000;
    private static readonly string DEF_HOST_NAME = "127.0.0.1";
    
    private bool _disposed;
    private TcpClient _tcpClient;
    private NetworkStream _netStream;
    private List<byte> _rxData = new List<byte>();
    private object _syncRxData = new object();
    private string _hostName = DEF_HOST_NAME;
    private int _port = DEF_PORT;
    private int _readBuffSize = 1024;
    private string _connectError = "";
    /// <summary>
    /// Handle of the last started write; TransmitAsync waits on it and Dispose drops it.
    /// </summary>
    private IAsyncResult _arWriteAsync;
    private byte[] _rxBuffer;
    private bool _isBusy;


    public TcpCom() { }

    public string HostName
    {
      get { return _hostName; }
      set
      {
        if (value == null) { throw new ArgumentNullException("HostName"); }
        _hostName = value;
      }
    } //HostName

    public int Port
    {
      get { return _port; }
      set
      {
        if ((value < 1) || (value > 65535)) { throw new ArgumentOutOfRangeException("Port"); }
        _port = value;
      }
    }

    public int ReadBuffSize
    {
      get { return _readBuffSize; }
      set
      {
        if (value < 1) { throw new ArgumentOutOfRangeException("ReadBuffSize"); }
        _readBuffSize = value;
      }
    } //ReadBuffSize

    public bool IsConnected
    {
      get 
      { 
        if (_tcpClient == null) { return false; }
        // TcpClient.Connected reflects the last socket operation, so a silently lost peer reads as
        // connected until a read or write fails.
        return _tcpClient.Connected;
      }
    } //IsConnected

    public bool IsBusy
    {
      get { return _isBusy; }
    } //IsBusy

    public string Description
    {
      get { return (HostName + ":" + Port.ToString()); }
    }

    public bool Connect()
    {
      // An existing client, open or not yet closed, makes Connect return false without touching
      // ConnectError; Close clears it so a new attempt can proceed.
      if (_tcpClient != null) { return false; }

      try
      {
        _disposed = false;
        _isBusy = false;
        _tcpClient = new TcpClient();
        _tcpClient.Connect(HostName, Port);
        _netStream = _tcpClient.GetStream();
        // The receive buffer is sized here, so a ReadBuffSize change applies from the next
        // Connect.
        _rxBuffer = new byte[ReadBuffSize];
        ClearRxData();
        _netStream.BeginRead(_rxBuffer, 0, _rxBuffer.Length, NetStreamReadDone, _netStream);
        _connectError = "";
        return true;
      }
      catch (SocketException e)
      {
        _connectError = e.Message;
        // Close releases the half-built client and nulls it, so Connect can be called again; only
        // SocketException is caught, other failures propagate.
        Close();
        return false;
      }
    } //Connect

    public void Disconnect() { Close();}

    public void TransmitAsync(byte[] buffer, int offset, int count)
    {
      if (buffer == null) { throw new ArgumentNullException("buffer"); }
      if (offset < 0) { throw new ArgumentOutOfRangeException("offset < 0"); }
      if (count < 0) { throw new ArgumentOutOfRangeException("count < 0"); }
      if ((offset + count) > buffer.Length) { throw new ArgumentException("offset + count > buffer.Length"); }

      // Checks that the objects exist rather than IsConnected; a missing connection is reported
      // through Eot as a failure on the calling thread.
      if ((_tcpClient == null) || (_netStream == null))
      {
        ComResultEventArgs ea = new ComResultEventArgs(false, "Not Connected");
        OnEot(ea);
        return;
      }

      // Blocks until the previous write completes so writes do not interleave; after Dispose the
      // handle is gone and no wait happens.
      if (_arWriteAsync != null)
      {
        _arWriteAsync.AsyncWaitHandle.WaitOne();
      }

      WriteAsync(buffer, offset, count);

    } //TransmitAsync

    /// <summary>
    /// Returns the receive data in buffer and clears the receive buffer thereafter.
    /// </summary>
    /// <returns>The received data in the internal receive buffer</returns>
    public byte[] Read()
    {
      return ReadRxData();
    }

    public void ClearReadBuffer() { ClearRxData(); }

    public string ConnectError
    {
      get { return _connectError; }
    } //ConnectError

    public event EventHandler<ComResultEventArgs> Eot;

    public event EventHandler<EventArgs> RxData;

    public event EventHandler<ComChannelClosedEventArgs> ClosedByRemoteStation;


    public void Dispose() { Dispose(true); }

    private void Dispose(bool disposing)
    {
      if (!_disposed && disposing)
      {
        // Close down the connection
        _arWriteAsync = null;
        if (_netStream != null)
        {
          _netStream.Close();
          // Nulling the stream and client is what lets TransmitAsync see the channel as closed and
          // Connect create a new client.
          _netStream = null;
        }
        if (_tcpClient != null)
        {
          _tcpClient.Close();
          _tcpClient = null;
        }
        _disposed = true;
      }
    }

    public void Close() { Dispose(true); }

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

    private byte[] ReadRxData()
    {
      lock (_syncRxData)
      {
        // Copy and clear happen under one lock, so bytes appended by the read callback end up in
        // this result or the next one.
        byte[] copy = _rxData.ToArray();
        _rxData.Clear();
        return copy;
      }
    } //ReadRxData

    private void NetStreamReadDone(IAsyncResult ar)
    {
      try
      {
        NetworkStream ns = (NetworkStream)ar.AsyncState;
        int count = 0;
        try
        {
          count = ns.EndRead(ar);

          // Zero bytes from EndRead means the peer has closed the connection; the channel closes
          // and reports it with a true argument.
          if (count == 0)
          {
            Close();
            OnClosedByRemoteStation(new ComChannelClosedEventArgs(true));
          }
          else
          {
            // Bytes are copied out of _rxBuffer before the next BeginRead reuses it, and RxData
            // fires before that read starts.
            AddRxData(_rxBuffer, count);
            OnRxData();
            _netStream.BeginRead(_rxBuffer, 0, _rxBuffer.Length, NetStreamReadDone, _netStream);
          }
        }
        catch (System.IO.IOException)
        {
          // dirty hack to avoid a "cross-threads access-exception" 
          // in a later callback 
          bool disposed = _disposed;
          // The flag captured before Close tells the handler whether this object had already been
          // disposed when the read failed.
          Close();
          OnClosedByRemoteStation(new ComChannelClosedEventArgs(disposed));
        }
        catch (ObjectDisposedException)
        {
          // duplicate close events ignored
        }
        catch (Exception)
        {
          // timeout on peer alive check or on port disappearing
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    } //NetStreamReadDone

    private void WriteAsync(byte[] buffer, int offset, int count)
    {
      // Busy is cleared by the completion callback, or here when BeginWrite throws and no
      // callback follows.
      _isBusy = true;
      try
      {
        _arWriteAsync = _netStream.BeginWrite(buffer, offset, count, NetStreamWriteDone, _netStream);
      }
      catch (Exception ex)
      {
        _isBusy = false;
        ComResultEventArgs ea = new ComResultEventArgs(false, ex.Message);
        OnEot(ea);
      }
    } //WriteAsync

    private void NetStreamWriteDone(IAsyncResult ar)
    {
      try
      {
        NetworkStream ns = (NetworkStream)ar.AsyncState;
        ComResultEventArgs ea;

        try
        {
          // Busy is cleared before EndWrite, and any exception it throws becomes a failure result
          // carrying the message; Eot is then raised on the callback thread.
          _isBusy = false;
          ns.EndWrite(ar);
          ea = new ComResultEventArgs(true, "");
        }
        catch (System.IO.IOException ex)
        {
          ea = new ComResultEventArgs(false, ex.Message);
        }
        catch (ObjectDisposedException ex)
        {
          ea = new ComResultEventArgs(false, ex.Message);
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
    } //NetStreamWriteDone


    private void OnEot(ComResultEventArgs e)
    {
      if (e == null) { throw new ArgumentNullException("e"); }
      // The handler is read once into a local so a handler removed on another thread cannot
      // produce a null call.
      EventHandler<ComResultEventArgs> eot = Eot;
      if (eot != null) { eot(this, e); }
    }

    private void OnRxData()
    {
      EventHandler<EventArgs> rxData = RxData;
      if (rxData != null) { rxData(this, EventArgs.Empty); }
    }

    private void OnClosedByRemoteStation(ComChannelClosedEventArgs e)
    {
      if (e == null) { throw new ArgumentNullException("e"); }
      EventHandler<ComChannelClosedEventArgs> closedBRS = ClosedByRemoteStation;
      if (closedBRS != null) { closedBRS(this, e); }
    }
  }
}
