/*
 * Runs a device search over UDP broadcast and serial ports together, collects what both report
 * into one list bound through a collection view, and raises events so the view can open network
 * configuration or accept the chosen device. Scanner callbacks arrive on other threads and are
 * marshalled to the UI dispatcher before they touch the list. One in-progress flag per scanner
 * feeds IsScanning, which disables Refresh while either scan runs. When both flags are clear and
 * exactly one device was found, that device is pre-selected. StartScan clears the bound
 * collection, so it belongs on the thread that created the view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Data;
using System.Threading;
using System.Windows.Input;

using TLOEditor.Communication;
using TLOEditor.Communication.Scanner;
using TLOEditor.Components.Storage;
using TLOEditor.ViewModel;

namespace TLOEditor.Dialogs.ViewModel
{
   /// <summary>
   /// Data and behaviour of the view SearchDispWindowView.
   /// </summary>
   public class SearchDispVM : ViewModelBase
   {
      #region Variables

      /// <summary>
      /// Both scan paths append here, and only on the UI thread, because the view below is bound to
      /// this collection.
      /// </summary>
      private ObservableCollection<DeviceItem>    _deviceItems;
      private ListCollectionView                  _deviceItemsView;
      private DeviceItem                          _selectedDevice;

      /// <summary>
      /// The scanner listens and sends on the two port numbers defined in UdpScanPorts.
      /// </summary>
      private UdpScanner _ethScanner = new UdpScanner((int)UdpScanPorts.UDPRxPort, (int)UdpScanPorts.UDPTxPort);
      /// <summary>
      /// Cleared by the UDP finished handler or by AbortScan.
      /// </summary>
      private bool       _ethScanInProgress;

      private SerialTLOScanner   _serScanner = new SerialTLOScanner();
      /// <summary>
      /// Cleared only when the serial scanner reports completion, including after an abort request.
      /// </summary>
      private bool               _serScanInProgress;

      private ICommand _configNetworkCmd;
      private ICommand _refreshCmd;
      private ICommand _configItemNetworkCmd;
      private ICommand _dispSelectedCmd;

      #endregion

      #region Construction and Handlers

      // -------------------------------------------------------------
      public SearchDispVM()
         : base()
      {
         InitialScanDelay = 0;

         _deviceItems  = new ObservableCollection<DeviceItem>();
         _deviceItemsView = new ListCollectionView(_deviceItems);
         
         // A single broadcast request is sent, made of the scan request token bytes.
         _ethScanner.BroadcastRequests = new List<byte[]>();
         _ethScanner.BroadcastRequests.Add(TLOScanTokens.ScanRequestBytes());
         _ethScanner.MultiIpAddr = false;
         // The parser converts raw UDP replies into the event arguments that
         // EthScanResponseHandler reads.
         _ethScanner.ResponseParser = new TLOScanResponseParser();
         _ethScanner.Response += EthScanResponseHandler;
         _ethScanner.ScanFinished += EthScanFinishedHandler;
         _ethScanner.RequestRetry = 1;
         _ethScanner.RequestWait = 1000;
         _ethScanner.RequestWaitCount = 2;
         _ethScanner.MaxResponseCount = 1000;

         
         // The serial scanner only signals completion; its results are read from ScanResult in the
         // handler.
         _serScanner.ScanFinished += SerScanFinishedHandler;

         // Listening to its own notifications lets the single-device pre-selection run each time
         // IsScanning is announced.
         PropertyChanged += PropertyChangedEventHandler;
      }

      /// <summary>
      /// The setter announces IsScanning rather than its own name because the view binds only to
      /// the combined flag; it raises the notification even when the value is unchanged.
      /// </summary>
      private bool EthScanInProgress 
      { 
         get { return _ethScanInProgress; }
         set
         {
            _ethScanInProgress = value;
            OnPropertyChanged("IsScanning");
         }
      }

      private bool SerScanInProgress
      {
         get { return _serScanInProgress; }
         set
         {
            _serScanInProgress = value;
            OnPropertyChanged("IsScanning");
         }
      }

      #endregion

      #region Properties

      public int InitialScanDelay { get; set; }

      public ListCollectionView DeviceItemsView { get { return _deviceItemsView; } }

      public DeviceItem SelectedDevice { get { return _selectedDevice; } set { _selectedDevice = value; } }

      public bool IsScanning { get { return EthScanInProgress || SerScanInProgress; } }

      #endregion

      #region Public Methods

      // -------------------------------------------------------------
      public void StartScan(int delayMS)
      {
         // Clearing before the scans start means a refresh never mixes old results with new ones.
         _deviceItems.Clear();

         // Both flags are set before the work is queued, so IsScanning is true and Refresh is
         // disabled immediately instead of only after the delay.
         EthScanInProgress = true;
         SerScanInProgress = true;
         ThreadPool.QueueUserWorkItem(s =>
         {
            // The delay runs on a pool thread, so the UI stays responsive while waiting.
            Thread.Sleep(delayMS);
            _ethScanner.StartRequest();
            _serScanner.Scan();
         });
      }

      /// <summary>
      /// The UDP flag is cleared at once, but the serial flag stays set until the serial scanner
      /// fires ScanFinished, so IsScanning can stay true for a while after an abort.
      /// </summary>
      public void AbortScan()
      {
         _ethScanner.StopRequest();
         EthScanInProgress = false;
         _serScanner.AbortScan = true;
      }

      #endregion

      #region Private Methods

      // -------------------------------------------------------------
      private void EthScanResponseHandler(object sender, UdpResponseEventArgs e)
      {
         // On a scanner thread the handler re-enters itself through the dispatcher; Invoke blocks
         // the scanner thread until the item is added, unlike the finished handlers, which use
         // BeginInvoke.
         if( Application.Current.Dispatcher.CheckAccess() )
         {
            TLOScanResponseEventArgs args = e as TLOScanResponseEventArgs;
            NetworkDeviceData networkData = new NetworkDeviceData(args);

            // Avoid duplicate network entries 
            if( _deviceItems.FirstOrDefault(item => item.DeviceData.Interface == networkData.Interface) == null )
            {
               // Items are compared only by the Interface string, so a second reply from the same
               // interface is dropped and the first one is kept.
               _deviceItems.Add(new DeviceItem(networkData));
            }
         }
         else
         {
            Action<object, UdpResponseEventArgs> action = this.EthScanResponseHandler;
            Application.Current.Dispatcher.Invoke(action, sender, e);
         }
      }
      
      // -------------------------------------------------------------
      private void EthScanFinishedHandler(object sender, UdpScanFinishedEventArgs e)
      {
         if (Application.Current.Dispatcher.CheckAccess())
         {
            EthScanInProgress = false;
            // Without this requery the Refresh button could stay disabled until the next user
            // input, because its CanExecute depends on IsScanning.
            CommandManager.InvalidateRequerySuggested();             // Force the ICommands to re-evaluate


            // The UDP scanner's log messages are written out after every completed UDP scan.
            DataExporter.StoreStringList(DataExporter.ETH_SCANNER_LOG_PATH, _ethScanner.LogMsg);
         }
         else
         {
            Action<object, UdpScanFinishedEventArgs> action = this.EthScanFinishedHandler;
            // BeginInvoke queues the call and returns at once, so the scanner thread is not held
            // up.
            Application.Current.Dispatcher.BeginInvoke(action, sender, e);
         }
      }

      // -------------------------------------------------------------
      private void SerScanFinishedHandler(object sender, EventArgs e)
      {
         if (Application.Current.Dispatcher.CheckAccess())
         {
            // Serial results are added without the duplicate check that is applied to network
            // replies.
            foreach (SerialScanData scanData in _serScanner.ScanResult)
            {
               SerialDeviceData deviceData = new SerialDeviceData(scanData);
               _deviceItems.Add(new DeviceItem(deviceData));
            }

            // The flag is cleared only after the items are added, so the pre-selection check sees
            // the final count.
            SerScanInProgress = false;
            CommandManager.InvalidateRequerySuggested();              // Force the ICommands to re-evaluate

            DataExporter.StoreStringList(DataExporter.SER_SCANNER_LOG_PATH, _serScanner.LogMsg);
         }
         else
         {
            Action<object, EventArgs> action = this.SerScanFinishedHandler;
            Application.Current.Dispatcher.BeginInvoke(action, sender, e);
         }
      }

      #endregion


      #region ICommands

      public ICommand ConfigNetworkCmd
      {
         get 
         {
            // The command is created on first access and the same instance is returned afterwards.
            if( _configNetworkCmd == null )
            {
               _configNetworkCmd = new RelayCommand(()=>
                     { 
                        OnConfigNetworkEvent(); 
                     },
                     ()=> 
                     { 
                        return true;
                     });
            }
            return _configNetworkCmd; 
         }
      }
      /// <summary>
      /// Raised with no data; what happens next is up to the subscribers.
      /// </summary>
      public event EventHandler<EventArgs> ConfigNetworkEvent;
      private void OnConfigNetworkEvent()
      {
         EventHandler<EventArgs> handler = ConfigNetworkEvent;
         if (handler != null)
         {
            handler(this, EventArgs.Empty);
         }
      }


      public ICommand ConfigItemNetworkCmd
      {
         get 
         {
            if( _configItemNetworkCmd == null )
            {
               // The command parameter supplied by the binding is passed on unchanged as the
               // event's device data, including a null.
               _configItemNetworkCmd = new RelayCommand<DeviceData>((item) =>
                     { 
                        OnConfigItemNetworkEvent(item);
                     },
                     (item)=> 
                     { 
                        return true;
                     });
            }
            return _configItemNetworkCmd; 
         }
      }
      public event EventHandler<DeviceDataEventArgs> ConfigItemNetworkEvent;
      private void OnConfigItemNetworkEvent(DeviceData item)
      {
         EventHandler<DeviceDataEventArgs> handler = ConfigItemNetworkEvent;
         if (handler != null)
         {
            handler(this, new DeviceDataEventArgs(item));
         }
      }


      public ICommand RefreshCmd
      {
         get
         {
            if( _refreshCmd == null )
            {
               // Refresh always rescans with no delay, whatever InitialScanDelay holds, and stays
               // disabled while IsScanning is true.
               _refreshCmd = new RelayCommand( ()=> { StartScan(0); },
                                               ()=> { return !IsScanning; });
            }
            return _refreshCmd; 
         }
      }

      public ICommand DispSelectedCmd
      {
         get 
         {
            if( _dispSelectedCmd == null )
            {
               // The command can always execute and only raises SelectDispEvent; subscribers
               // decide what to do with the selection.
               _dispSelectedCmd = new RelayCommand(()=>
                     { 
                        OnSelectDispEvent(); 
                     },
                     ()=> 
                     { 
                        return true;
                     });
            }
            return _dispSelectedCmd; 
         }
      }
      public event EventHandler<EventArgs> SelectDispEvent;
      private void OnSelectDispEvent()
      {
         EventHandler<EventArgs> handler = SelectDispEvent;
         if (handler != null)
         {
            handler(this, EventArgs.Empty);
         }
      }

      #endregion

      #region Event Handlers

      private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
      {
         // Runs on every IsScanning notification but acts only once both scans are finished; for
         // example, if the UDP scan finishes first, IsScanning is still true, and when the serial
         // scan later finishes with one device in total, that device is selected.
         if( e.PropertyName == "IsScanning" && !IsScanning )
         {
            // With zero devices, or with two or more, nothing is pre-selected.
            if( _deviceItems.Count == 1 )
            {
               // If one Device is found, it is pre-selected
               _deviceItems.ElementAt(0).IsSelected = true;
            }
         }
      }

      #endregion
   }


   /// <summary>
   /// Adapter class for SerialScanData to be used as DeviceData.
   /// </summary>
   [Serializable]
   public class SerialDeviceData : DeviceData
   {
      // --------------------------------------------------
      public SerialDeviceData(SerialScanData scanData)
         : base()
      {
         // The wrapper keeps a reference to the scan data, so its properties read the scan data's
         // current values each time.
         ScanData = scanData;
      }

      // --------------------------------------------------
      public SerialScanData  ScanData { get; private set; }

      // --------------------------------------------------
      public override string Alias { get { return ScanData.Info; } }
      /// <summary>
      /// Combines port and baud rate; for example ComPort "COM3" and Baudrate 115200 give "COM3,
      /// 115200".
      /// </summary>
      public override string Interface { get { return ScanData.ComPort + ", " + ScanData.Baudrate.ToString(); } }
      public override string Version { get { return ScanData.Version; } }
   }
}
