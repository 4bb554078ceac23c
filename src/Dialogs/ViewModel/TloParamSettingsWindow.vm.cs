/*
 * Writes the Alias text to a device's user info parameter over a COM port and reports the outcome
 * through ParamSettingsFinished. StartParamSettings builds the channel and a write protocol, sets
 * IsConfigInProgress, and connects asynchronously. The connect-completed handler starts the
 * transmission on the UI thread. The transmission-completed handler clears the flag, disconnects
 * and turns the protocol's error list into the event result. If the connection fails, only the
 * flag is cleared and no finished event is raised.
 */
using System;

using TLOEditor.Communication;
using TLOEditor.Components.Storage;
using TLOEditor.ViewModel;


namespace TLOEditor.Dialogs.ViewModel
{
   /// <summary>
   /// Data and behaviour of the view TloParamSettingsWindowView.
   /// </summary>
   public class TloParamSettingsVM : ViewModelBase, System.ComponentModel.IDataErrorInfo
   {
      #region Variables

      /// <summary>
      /// One handler serves every run; its events are subscribed once, in the constructor.
      /// </summary>
      private CommunicationHandler _comHandler = new CommunicationHandler();
      private string _alias;
      private string _comPort;
      private bool   _configInProgress;

      #endregion

      #region Construction and Handlers 

      // -------------------------------------------------------------
      public TloParamSettingsVM()
         : base()
      {
         _comHandler.TransmissionCompleted += ComTransmissionCompletedHandler;
         _comHandler.ConnectAsyncCompleted += ComConnectAsyncCompletedHandler;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Indicates whether an error occured.
      /// </summary>
      public bool HasError { get; private set; }
      public string Alias
      {
         set 
         { 
            // Notifies only on a real change, so rebinding the same text raises nothing.
            if( value != _alias )
            {
               _alias = value;
               OnPropertyChanged("Alias");
            }
         }
         get { return _alias; }
      }

      public string ComPort
      {
         set 
         { 
            if( value != _comPort )
            {
               _comPort = value;
               OnPropertyChanged("ComPort");
            }
         }
         get { return _comPort; }
      }

      public bool IsConfigInProgress
      {
         get { return _configInProgress; }
         set 
         { 
            if( value != _configInProgress )
            {
               _configInProgress = value;
               OnPropertyChanged("IsConfigInProgress");
            }
         }
      }

      #endregion

      // -------------------------------------------------------------
      public void StartParamSettings()
      {
         // Setup of the TLO Parameter Protocol to write some additional parameters
         CommunicationSettings settings = new CommunicationSettings();
         settings.CommunicationMode = CommunicationMode.ComPort;
         settings.ComPort = ComPort;

         ComChannelFactory channelFactory = new CmdComChannelFactory();
         // Each run replaces the handler's channel with a new one for the current ComPort.
         _comHandler.ComChannel = channelFactory.GetComChannel(settings);

         ParamProtocol = new TLOParameterProtocol();
         ParamProtocol.TransferMode = TransferMode.Write;
         ParamProtocol.TLOCommands = new System.Collections.Generic.List<NameValuePair>();
         // The alias is wrapped in double quotes; for example an Alias of Pump 1 is sent as the
         // value "Pump 1" including the quotes.
         ParamProtocol.TLOCommands.Add(new NameValuePair() { Name = "Cfg.Usr.InfoText", Value = "\"" + Alias + "\"" } );

         // The flag is set before connecting, so progress shows at once; one of the two completion
         // handlers clears it.
         IsConfigInProgress = true;
         _comHandler.ConnectAsync(false);
      }

      #region Private Methode

      /// <summary>
      /// Holds the write job between StartParamSettings and the connect handler, which transmits
      /// it.
      /// </summary>
      private TLOParameterProtocol ParamProtocol { get; set; }

      // -------------------------------------------------------------
      private void ComConnectAsyncCompletedHandler(object sender, EventArgs e)
      {
         if( System.Windows.Application.Current.Dispatcher.CheckAccess() )
         {
            // Transmission starts only when the connection succeeded; on failure only the flag is
            // cleared, and ParamSettingsFinished is not raised.
            if( _comHandler.IsConnected )
            {
               // Communication channel succesfull established -> start transmission
               _comHandler.Transmit(ParamProtocol, 1024, false);
            }
            else
            {
               IsConfigInProgress = false;
            }
         }
         else
         {
            Action<object, EventArgs> action = this.ComConnectAsyncCompletedHandler;
            // Re-enters on the UI thread without blocking the thread that reported the connection.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action, sender, e);
         }
      }

      // -------------------------------------------------------------
      private void ComTransmissionCompletedHandler(object sender, TransmissionCompletedEventArgs e)
      {
            // The flag is cleared and the port disconnected before the result is evaluated, so the
            // channel is released whether the write succeeded or failed.
            IsConfigInProgress = false;
            if (_comHandler.IsConnected)
            {
               _comHandler.Disconnect();
            }

            // Only a TLOParameterProtocol result leads to ParamSettingsFinished.
            TLOParameterProtocol paramProtocol = e.ComProtocol as TLOParameterProtocol;
            if( paramProtocol != null )
            {
               ParameterResponseHandler(paramProtocol);
            }
      }

      private void ParameterResponseHandler(TLOParameterProtocol comProtocol)
      {
         TLOResponseEventArgs args = new TLOResponseEventArgs();
         // Starts as success and is overwritten only when the protocol reports another result.
         args.Result = TransferResult.Success;
         if( comProtocol.Result != TransferResult.Success )
         {
            var errCmdList = comProtocol.ErrList;
            // The failed commands are logged before the message text is built.
            DataExporter.StoreComJobError(DataExporter.TLO_PARAM_ERR_LOG_PATH, errCmdList);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach( var errCmd in errCmdList )
            {
               // Each failed command adds two lines, the command and then its message; for example
               // one failed Cfg.Usr.InfoText entry gives "Cfg.Usr.InfoText", a newline, the error
               // text and a newline.
               sb.AppendLine(errCmd.Cmd).AppendLine(errCmd.ErrMsg);
            }

            args.Error = sb.ToString();

            args.Result = comProtocol.Result;
         }
         
         OnParamSettingsFinished(args);
      }

      #endregion

      #region Events

      // -------------------------------------------------------------
      public event EventHandler<TLOResponseEventArgs> ParamSettingsFinished;
      private void OnParamSettingsFinished(TLOResponseEventArgs args)
      {
         EventHandler<TLOResponseEventArgs> handler = ParamSettingsFinished;
         if (handler != null)
         {
            handler(this, args);
         }
      }

      #endregion


      #region IDataErrorInfo 

      // -------------------------------------------------------------
      public string Error
      {
         // Always reports no object-level error, so bound validation never marks this view model
         // as invalid.
         get { return null; }
      }

      // -------------------------------------------------------------
      public string this[string name]
      {
         // Returns null for every property name, so no individual field is ever flagged.
         get { return null; }
      }

      // -------------------------------------------------------------
      private void UpdateError()
      {
      }

      #endregion
   }
}
