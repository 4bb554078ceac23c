using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Linq;
using System.Threading;
using TLOEditor.Properties; 

namespace TLOEditor.Communication
{
  /// <summary>
  /// This class implements a serial device scanner for the TLO100 devices
  /// </summary>
  class SerialTLOScanner: IDisposable
  {
    private bool _disposed;

    private SerialCom _comPort = new SerialCom();
    private string[] _portNameList;
    private List<SerialScanData> _scanData = new List<SerialScanData>();
    /// <summary>
    /// Read once per process; settings changed later do not affect the scanner.
    /// </summary>
    static int CodePage = Settings.Default.SerialCodePage;


    /// <summary>
    /// Initializes a new instance of the <see cref="SerialTLOScanner"/> class.
    /// </summary>
    public SerialTLOScanner()
    {
      LogMsg = new List<string>();

      AbortAfterFirstFinding = false;
      // A wait of 2000 ms after each port open gives the device time to come up before it is asked
      // anything.
      OpenPortDelay = 2000;

      _comPort.Handshake = Handshake.None;
      _comPort.DataBits = 8;
      _comPort.StopBits = StopBits.One;
      _comPort.Parity = Parity.None;
      _comPort.ReadTimeout = SerialPort.InfiniteTimeout;
      _comPort.WriteTimeout = 2000;

      _comPort.Eot += new EventHandler<ComResultEventArgs>(ComPortEotEventHandler);
      // Replies, timeouts and the start move the scan on one at a time, under one lock.
      _comPort.RxData += (s, e) => { lock (_syncScan) { ComPortRxDataEventHandler(s, e); } };

      // The timer starts disabled; it is armed only by TriggerRxTimeout.
      _timerRxTimeout = new Timer(RxTimeoutHandler);
    }


    /// <summary>
    /// Gets the scan count.
    /// </summary>
    /// <value>The count.</value>
    public int ScanCount
    {
      get 
      { 
        if (_portNameList == null) { return 0; }

        // One attempt for each port and baud rate. Example: 3 ports times 1 rate gives 3.
        return _portNameList.Count() * _baudRatesToCheck.Length; 
      }
    }

    /// <summary>
    /// Gets the index of the current scan.
    /// </summary>
    /// <value>The index of the scan.</value>
    public int ScanIndex { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the scan is aborted after the first finding of a tlo device. (false default)
    /// </summary>
    /// <value><c>true</c> if [abort after first finding]; otherwise, <c>false</c>.</value>
    public bool AbortAfterFirstFinding { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the scan is aborted when the next port an baudrate combination is attempted.(false default)
    /// </summary>
    /// <value><c>true</c> if [abort scan]; otherwise, <c>false</c>.</value>
    public bool AbortScan { get; set; }

    /// <summary>
    /// The waiting time in ms after opening a port; before the first transmission on an port is attempted.
    /// </summary>
    /// <value>The open port delay in ms.</value>
    public int OpenPortDelay { get; set; }

    /// <summary>
    /// Gets the result of the last scan.
    /// </summary>
    /// <value>The result.</value>
    public List<SerialScanData> ScanResult { get { return _scanData; } }

    public List<string> LogMsg { get; private set; }


    public event EventHandler<EventArgs> ScanFinished;

    public void Dispose() { Dispose(true); }

    private void Dispose(bool disposing)
    {
      if (!_disposed && disposing)
      {
        if (_comPort != null)
        {
          _comPort.Close();
        }
        if (_timerRxTimeout != null)
        {
          _timerRxTimeout.Dispose();
        }
        _disposed = true;
      }
    }

    private void ComPortEotEventHandler(object sender, ComResultEventArgs e)
    {
      if (!e.Result)
      {
        LogMsg.Add("ComPort Transmission Error");
        return;
      }
    } //ComPortEotEventHandler

    private void ComPortRxDataEventHandler(object sender, EventArgs e)
    {
      // Any received data stops the timeout; the timeout is armed again below while the response
      // is still incomplete.
      StopRxTimeout();

      byte[] rx = _comPort.Read();

      for (int i=0; i< rx.Length; i++)
      {
        // Bytes are fed to the parser one at a time so it detects the end of a reply exactly,
        // without taking in the next reply's bytes.
        _parser.AddToResponse(new byte[] { rx[i] });
        bool success = _parser.CheckResponseComplete();
        if (success)
        {
          byte[] response = _parser.Response;
          _parser.ClearResponse();

          try
          {
            // response successfully parsed so far			
            // if this is the first, save it in the list and continue with an "INFO?" request
            if (_curScanData == null)
            {
              _curScanData = new SerialScanData() { Baudrate = _curBaudRate, ComPort = _curPortName };
              _scanData.Add(_curScanData);
              LogMsg.Add(string.Format("Response Received {0}, {1}", _curPortName, _curBaudRate ));
            }

            if (_requestState == RequestState.Version)
            {
              _curScanData.Version = ParseRequestVersionResponse(response);
              _requestState = RequestState.Info;
              InfoRequest();
              StartTransmission();
              // The break drops any remaining bytes in rx; the new request starts with a cleared
              // parser.
              break;
            }
            else if (_requestState == RequestState.Info)
            {
              _curScanData.Info = ParseRequestInfoResponse(response);
              LogMsg.Add(string.Format("Found Device {0}, {1}, {2}, {3}", _curScanData.ComPort, _curScanData.Baudrate, _curScanData.Info, _curScanData.Version));
              ContinueScan();
              break;
            }
          }
          // parser errors
          catch (Exception ex)
          {
            // A reply that cannot be parsed removes the partial result, so ScanResult only holds
            // devices that answered both requests.
            LogMsg.Add("Invalid Response: " + ex.Message);

            if (_curScanData != null)
            {
               _scanData.Remove(_curScanData);
            }
            ContinueScan();
          }
        }
        else
        {
          TriggerRxTimeout();
        }
      }
    } //ComPortRxDataEventHandler

    public void Scan()
    {
      // A second Scan call while a scan is running is ignored.
      if (_scanning) { return; }
      _scanning = true;

      _portNameList = SerialPort.GetPortNames();

      AbortScan = false;
      _portIndex = 0;
      _baudRateIndex = 0;
      ScanResult.Clear();
      // Starts at 1 and is advanced by each GetNextBaudRate, so it counts past ScanCount by one by
      // the end.
      ScanIndex = 1;
      LogMsg.Clear();

      // Scan each available com port for a TLO device
      if (!GetNextPortName(out _curPortName))
      {
        OnScanFinished();
        return;
      }

      lock (_syncScan) { ContinueScan(); }
    } //Scan


    #region Scanner
    private bool GetNextPortName(out string portName)
    {
      if (_portIndex < _portNameList.Length)
      {
        portName = _portNameList[_portIndex++];
        return true;
      }
      // Resets the index once all ports are used up, so a later scan begins at the first port.
      _portIndex = 0;
      portName = "";
      return false;
    } //GetNextPortName

    private bool GetNextBaudRate(out int baudRate)
    {
      if (_baudRateIndex < _baudRatesToCheck.Length)
      {
        baudRate = _baudRatesToCheck[_baudRateIndex++];
        ScanIndex++;
        return true;
      }
      // Resets the index, so the next call restarts at the first rate for the next port.
      _baudRateIndex = 0;
      baudRate = 0;
      return false;
    } //GetNextBaudRate

    private void SkipComPort()
    {
      // Keeps ScanIndex in step with progress when a port cannot be opened and its remaining rates
      // are skipped.
      ScanIndex += _baudRatesToCheck.Length - _baudRateIndex;
      _baudRateIndex = _baudRatesToCheck.Length;
    } //SkipComPort

    /// <summary>
    /// Moves to the next port and baud rate combination. It runs from the timer thread, the receive
    /// thread and the caller.
    /// </summary>
    private void ContinueScan()
    {
      StopRxTimeout();
      _curScanData = null;
      _requestState = RequestState.Version;
      // Every new combination starts with the version request.
      VersionRequest();

      if (AbortScan || (AbortAfterFirstFinding && _scanData.Count != 0))
      {
        _comPort.Close();
        StopRxTimeout();

        if (AbortScan) { LogMsg.Add("Scanning aborted"); }
        if (AbortAfterFirstFinding && (_scanData.Count != 0)) { LogMsg.Add("Scanning abborted after first finding"); }

        OnScanFinished();
        return;
      }

      // Rates are exhausted for this port, so the port is closed before the next one is tried.
      if (!GetNextBaudRate(out _curBaudRate))
      {
        LogMsg.Add(string.Format("Close Port: {0}", _curPortName)); 
        _comPort.Close();

        // Because the baud rate index was reset, this call restarts the rate list for the next
        // port.
        if (!GetNextBaudRate(out _curBaudRate))
        {
          OnScanFinished();
          return;
        }
        else if (!GetNextPortName(out _curPortName))
        {
          OnScanFinished();
          return;
        }
        DoScan();
      }
      else
      {
        DoScan();
      }
    } //ContinueScan

    private void DoScan()
    {
      // A closed port is opened at the new rate; an open port only has its rate changed.
      if (!_comPort.IsConnected)
      {
        // Blocks the calling thread for OpenPortDelay, which may be a timer or serial event
        // thread.
        Thread.Sleep(OpenPortDelay);
        if (_curPortName == "") { return; }

        _comPort.PortName = _curPortName;
        _comPort.BaudRate = _curBaudRate;

        if (!_comPort.Connect())
        {
          LogMsg.Add(string.Format("Open Port failed! {0} {1}", _curPortName, _curBaudRate));
          SkipComPort();
          ContinueScan();
          return;
        }
        LogMsg.Add(string.Format("Open Port: {0} {1}", _curPortName, _curBaudRate));
        StartTransmission();
      }
      else
      {
        try
        {
          LogMsg.Add(string.Format("Set Baudrate: {0} {1}", _curPortName, _curBaudRate));
          _comPort.BaudRate = _curBaudRate;
          // Bytes left from the old rate are dropped before the request goes out, not after.
          _comPort.DiscardBuffers();
          StartTransmission();
        }
        catch (System.IO.IOException)
        {
          LogMsg.Add(string.Format("Set Baudrate failed! {0} {1}", _curPortName, _curBaudRate));
          ContinueScan();
          return;
        }
      }
    }

    private bool _scanning;

    SerialScanData _curScanData;

    private void StartTransmission()
    {
      StopRxTimeout();
      _parser.ClearResponse();
      _comPort.ClearReadBuffer();
      _comPort.TransmitAsync(_requestBuffer, 0, _requestBuffer.Length);
      TriggerRxTimeout();
    } //StartTransmission

    #region receive timeout

    const int _rxTimeout = 1000;
    bool _rxTimeoutRunning;
    Timer _timerRxTimeout;
    readonly object _syncScan = new object();

    /// <summary>
    /// Runs on a thread-pool thread; a missing reply moves the scan on to the next combination.
    /// A timeout that a reply stopped while this call waited for the lock is ignored.
    /// </summary>
    private void RxTimeoutHandler(object state)
    {
      lock (_syncScan)
      {
        if (!_rxTimeoutRunning) { return; }
        LogMsg.Add("Rceive Timeout! Invalid Response, continue scan!");
        StopRxTimeout();
        ContinueScan();
      }
    } //RxTimeoutHandler

    private void TriggerRxTimeout()
    {
      _rxTimeoutRunning = true;
      // One-shot: the timer fires once.
      _timerRxTimeout.Change(_rxTimeout, Timeout.Infinite);
    } //TriggerRxTimeout

    private void StopRxTimeout()
    {
      _rxTimeoutRunning = false;
      _timerRxTimeout.Change(Timeout.Infinite, Timeout.Infinite);
    } //StopRxTimeout

    #endregion 

    private void OnScanFinished()
    {
      _scanning = false;
      EventHandler<EventArgs> scanFinished = ScanFinished;
      if (scanFinished != null) { scanFinished(this, EventArgs.Empty); }
    } //OnScanFinished

    #endregion 


    #region instrument requests and parser

    private byte[] _requestBuffer;
    /// <summary>
    /// Shared parser that finds where each device reply ends; it is reused for every request.
    /// </summary>
    private TLOPropertyComJob _parser = new TLOPropertyComJob(new byte[0], CodePage);
    private RequestState _requestState;
    private enum RequestState
    {
      Version,
      Info
    }

    /// <summary>
    /// Only prepares _requestBuffer; StartTransmission sends it.
    /// </summary>
    private void VersionRequest()
    {
      string request = @"?root.version;";
      _requestBuffer = Encoding.GetEncoding(CodePage).GetBytes(request);
    }

    private void InfoRequest()
    {
      string request = @"root.info;";
      _requestBuffer = Encoding.GetEncoding(CodePage).GetBytes(request);
    }

    private string ParseRequestScalar(byte[] data, string propName)
    {
      // A reply must have the form name=value. Empty pieces are dropped, so "a==b" still gives two
      // tokens.
      string[] tokens = Encoding.GetEncoding(CodePage).GetString(data).Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

      if (tokens.Length != 2) { throw new ArgumentException("Invalid " + propName + " Response"); }

      // The name must contain propName, compared without regard to case, after surrounding
      // whitespace and line breaks are trimmed.
      if (tokens[0].Trim().Trim(new char[] { '\r', '\n' }).ToLower().IndexOf(propName.ToLower()) < 0)
      {
        throw new ArgumentException("Error requesting " + propName);
      }
      // Strips the ending semicolon, quotes and spaces from the value.
      return tokens[1].Trim(new char[] { ';', '\"', ' ' });
    } //ParseRequestScalar


    private class ScanResponse
    {
      public string Version { get; set; }
      public string Info { get; set; }
    }

    private string ParseRequestVersionResponse(byte[] data)
    {
      return ParseRequestScalar(data, "root.version");
    } //ParseRequestVersionResponse

    private string ParseRequestInfoResponse(byte[] data)
    {
      return ParseRequestScalar(data, "root.info");
    } //ParseRequestInfoResponse

    #endregion 
 

    #region scan device member variables

    /// <summary>
    /// Only 115200 baud is tried. Adding rates multiplies ScanCount and scan time.
    /// </summary>
    private readonly int[] _baudRatesToCheck = new int[] { 115200 };
    private string _curPortName = "";
    private int _curBaudRate;
    private int _portIndex;
    private int _baudRateIndex;

    #endregion 
  }
}
