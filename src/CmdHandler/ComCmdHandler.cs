/*
 * Routes four WPF commands (send text, read device settings, time short, date short) to a device
 * connection and turns the device's answers into application state. Each Executed handler builds a
 * new data channel from the view model's communication settings, stores the matching protocol
 * builder in ComProtocolGetter and calls Connect. HandleConnectAsyncCompleted then runs on the UI
 * thread, calls that stored builder only if the connection is up, and transmits the protocol.
 * HandleTransmissionCompleted disconnects, raises CommunicationCompleted and dispatches on the
 * protocol type: property reads rebuild or update the application's TLORoot and the view model,
 * and error lists go to the error log. The private Test methods and sample strings at the end
 * drive the serializers, converters and the completion handler directly, without a device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DataConverter = TLOEditor.Components.DataConverter;
using Storage = TLOEditor.Components.Storage;
using TLOData = TLOEditor.Components.TLOData;
using TLOEditor.Commands;
using TLOEditor.Communication;
using TLOParameter = TLOEditor.Components.TLOParameter;
using ViewModel = TLOEditor.ViewModel;

namespace TLOEditor.CmdHandler
{
    /// <summary>
    /// An instance is usable once ComHandler and MainViewModel are assigned and AddCommandBindings
    /// has attached the bindings to an element. The Executed handlers and the completion handlers
    /// read MainViewModel without a null check, so it must be set before any command runs.
    /// </summary>
    internal class ComCmdHandler
    {
        /// <summary>
        /// The four bindings are created once in the constructor and kept in fields, so
        /// AddCommandBindings attaches these same instances.
        /// </summary>
        private CommandBinding _sendDataCmdBinding;
        private CommandBinding _readSettingsCmdBinding;
        private CommandBinding _timeShortCmdBinding;
        private CommandBinding _dateShortCmdBinding;
        /// <summary>
        /// Static, so every instance shares one lookup of the localized MainWindowRes strings; it
        /// supplies the caption of the read-failure message box.
        /// </summary>
        private static System.Resources.ResourceManager _res = new System.Resources.ResourceManager("TLOEditor.Resources.Language.MainWindowRes", typeof(App).Assembly);

        /// <summary>
        /// Holds the builder chosen by the most recent Executed handler until the connection
        /// completes. Because there is only one field, a second command executed before the first
        /// connection completes replaces the first command's builder.
        /// </summary>
        private Func<IComProtocolEx> ComProtocolGetter = null;
        /// <summary>
        /// The protocol built for the current connection; it is passed to Transmit and comes back
        /// as e.ComProtocol in HandleTransmissionCompleted.
        /// </summary>
        private IComProtocolEx ComProtocol { get; set; }
        private IComHandler _comHandler = null;

        public ViewModel.MainWndVM MainViewModel { get; set; }

        /// <summary>
        /// The setter moves both event subscriptions from the old handler to the new one, so a
        /// replaced handler can no longer call back into this instance. Assigning the same handler
        /// again leaves exactly one subscription. The new value must not be null, because the
        /// subscription dereferences it after the field has been overwritten.
        /// </summary>
        public IComHandler ComHandler
        {
            get
            {
                return _comHandler;
            }
            set
            {
                // On the first assignment the field is still null, so there is nothing to
                // unsubscribe.
                if (_comHandler != null)
                {
                    _comHandler.TransmissionCompleted -= HandleTransmissionCompleted;
                    _comHandler.ConnectAsyncCompleted -= HandleConnectAsyncCompleted;
                }
                _comHandler = value;
                _comHandler.TransmissionCompleted += HandleTransmissionCompleted;
                _comHandler.ConnectAsyncCompleted += HandleConnectAsyncCompleted;
            }
        }

        /// <summary>
        /// Each binding pairs one TLOEditorCommands command with its Executed and CanExecute
        /// handlers. The bindings have no effect until AddCommandBindings adds them to an element.
        /// </summary>
        public ComCmdHandler()
        {
            _sendDataCmdBinding = new CommandBinding(TLOEditorCommands.SendData, HandleSendExecuted, HandleSendCanExecute);
            _readSettingsCmdBinding = new CommandBinding(TLOEditorCommands.ReadDeviceSettings, HandleReadSetttingsExecuted, HandleReadSettingsCanExecute);
            _timeShortCmdBinding = new CommandBinding(TLOEditorCommands.TimeShort, HandleTimeShortExecuted, HandleTimeShortCanExecute);
            _dateShortCmdBinding = new CommandBinding(TLOEditorCommands.DateShort, HandleDateShortExecuted, HandleDateShortCanExecute);
        }

        /// <summary>
        /// Adding the bindings to an element's CommandBindings lets the four commands, when raised
        /// from that element or routed through it, reach the handlers below. A null element throws
        /// before any binding is added.
        /// </summary>
        public void AddCommandBindings(UIElement cmdBindingElement)
        {
            if (cmdBindingElement == null)
            {
                throw new ArgumentNullException("cmdBindingElement");
            }
            cmdBindingElement.CommandBindings.Add(_sendDataCmdBinding);
            cmdBindingElement.CommandBindings.Add(_readSettingsCmdBinding);
            cmdBindingElement.CommandBindings.Add(_timeShortCmdBinding);
            cmdBindingElement.CommandBindings.Add(_dateShortCmdBinding);
        }

        #region Command Handlers
        /// <summary>
        /// All four CanExecute handlers apply the same rule: a command is enabled as soon as a
        /// ComHandler is assigned. They do not check whether a connection is open or whether
        /// MainViewModel is set.
        /// </summary>
        private void HandleSendCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ComHandler != null);
        }
        private void HandleSendExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // ----------------------------------------
            // no long time consumimg things at all
            // --> only connect or fail 
            // ----------------------------------------

            ComChannelFactory dataChannelFactory = new DataComChannelFactory();
            // The channel is rebuilt from the current settings on every execution, so settings
            // changed in the view model take effect on the next command.
            ComHandler.ComChannel = dataChannelFactory.GetComChannel(MainViewModel.GetCommunicationSettings());

            // Only the method is stored here, not its result, so the text, date and time written
            // to the device are taken when the connection completes, not when the command is
            // executed.
            ComProtocolGetter = this.GetWriteTextComProtocol;

            // The outcome of the connection is handled in HandleConnectAsyncCompleted, which the
            // ComHandler setter subscribed to the handler's ConnectAsyncCompleted event.
            ComHandler.Connect();
        }
        private void HandleReadSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ComHandler != null);
        }
        private void HandleReadSetttingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // ----------------------------------------
            // no long time consumimg things at all
            // --> only connect or fail 
            // ----------------------------------------

            ComChannelFactory dataChannelFactory = new DataComChannelFactory();
            ComHandler.ComChannel = dataChannelFactory.GetComChannel(MainViewModel.GetCommunicationSettings());

            // The read builder needs no data from the view model; it only names the properties to
            // request.
            ComProtocolGetter = this.GetReadSettingsComProtocol;

            ComHandler.Connect();
        }
        private void HandleTimeShortCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ComHandler != null);
        }
        private void HandleTimeShortExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // ----------------------------------------
            // no long time consumimg things at all
            // --> only connect or fail 
            // ----------------------------------------

            ComChannelFactory dataChannelFactory = new DataComChannelFactory();
            ComHandler.ComChannel = dataChannelFactory.GetComChannel(MainViewModel.GetCommunicationSettings());

            // The same connect-first pattern is used here, but the stored builder writes a time
            // placeholder text.
            ComProtocolGetter = this.GetTimeShortComProtocol;

            ComHandler.Connect();
        }
        private void HandleDateShortCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ComHandler != null);
        }
        private void HandleDateShortExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // ----------------------------------------
            // no long time consumimg things at all
            // --> only connect or fail 
            // ----------------------------------------

            ComChannelFactory dataChannelFactory = new DataComChannelFactory();
            ComHandler.ComChannel = dataChannelFactory.GetComChannel(MainViewModel.GetCommunicationSettings());

            // The same pattern again, with a builder that writes a date placeholder text.
            ComProtocolGetter = this.GetDateShortComProtocol;

            ComHandler.Connect();
        }
        #endregion
        #region Communication done handling
        /// <summary>
        /// The event may arrive on a thread other than the UI thread. In that case the else branch
        /// posts this same method, with the same arguments, to the application dispatcher and
        /// returns. As a result, the message box and the view-model updates in the body only ever
        /// run on the UI thread.
        /// </summary>
        private void HandleConnectAsyncCompleted(object sender, EventArgs e)
        {
            //Read from non dispatcher thread !!!!!
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Running on the UI thread
                // we have to make an decision here what we do 
                // if the connection is wait for the incomming data
                // or connection failed
                //////////////////////////////////////////////////
                if (ComHandler.IsConnected)
                {
                    try
                    {
                        // This calls the builder chosen by the last command. If the builder
                        // throws, the error is shown and the connection is closed before
                        // returning, so no connection is left open without a transmission.
                        ComProtocol = ComProtocolGetter();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        // we have to close the connection if exception, cancellation was raised
                        if (ComHandler.IsConnected)
                        {
                            ComHandler.Disconnect();
                        }
                        return;
                    }

                    // The result of the transmission arrives through TransmissionCompleted, and
                    // HandleTransmissionCompleted closes the connection again.
                    ComHandler.Transmit(ComProtocol, 1024, true);
                }
                else
                {
                    // leave the cmd here alone !!!!. The ViewModel send the cmd width an cast
                    // code execution, throws an exception, when the object depencies are not fullfilled
                    //////////////////////////////////////////////////////////////////////////////////////
                    MainViewModel.DeviceAvailable = false;
                }
            }
            else
            {
                // The delegate points back to this method, so the dispatcher re-enters it on the
                // UI thread, where the CheckAccess branch runs.
                Action<object, EventArgs> invAction = new Action<object, EventArgs>(this.HandleConnectAsyncCompleted);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(invAction, new object[] { sender, e });
            }
        }
        /// <summary>
        /// The connection is closed and CommunicationCompleted is raised before the result is
        /// inspected, so subscribers hear about every completion, including failed ones. The result
        /// is then routed by its runtime type: each as-cast yields null for the other protocol
        /// type. A protocol of neither type causes only the disconnect and the event.
        /// </summary>
        private void HandleTransmissionCompleted(object sender, TransmissionCompletedEventArgs e)
        {
            if (ComHandler.IsConnected)
            {
                ComHandler.Disconnect();
            }

            OnCommunicationCompleted();

            //--------------------------------------------
            //     properties protocol
            //--------------------------------------------
            TLOPropertiesProtocol tloPropProt = e.ComProtocol as TLOPropertiesProtocol;
            // The properties path covers both reads (the read-settings command) and writes (the
            // send, time and date commands).
            if (tloPropProt != null)
            {
                var errList = tloPropProt.ErrList;

                // Any error stops processing of the received values. A failed read marks the
                // device unavailable; a failed write leaves the DeviceAvailable flag unchanged.
                if (errList.Count != 0)
                {
                    HandleCommunicationError(errList);

                    if (tloPropProt.TransferMode == TransferMode.Read)
                    {
                        // reading failed, the device is not available
                        MainViewModel.DeviceAvailable = false;
                    }

                    return;
                }

                // Transfer modes other than Read and Write fall through with no further action.
                if (tloPropProt.TransferMode == TransferMode.Read)
                {
                    HandleTLOPropertiesReaded(tloPropProt);
                }
                else if (tloPropProt.TransferMode == TransferMode.Write)
                {
                    HandleTLOPropertiesWritten(tloPropProt);
                }
            }
            //                     parameter protocol
            //--------------------------------------------
            TLOParameterProtocol tloParamProt = e.ComProtocol as TLOParameterProtocol;
            // This check runs independently of the properties branch above, so a properties
            // protocol that returned early never reaches it, and every other result passes through
            // both casts.
            if (tloParamProt != null)
            {
                HandleParameterResponse(tloParamProt);
            }
        }

        /// <summary>
        /// Raised once for each transmission completion, after the disconnect, whether or not the
        /// device reported errors.
        /// </summary>
        public event EventHandler<EventArgs> CommunicationCompleted;
        protected virtual void OnCommunicationCompleted()
        {
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot make the invocation fail.
            var handler = this.CommunicationCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The raw properties are logged before parsing, so they are recorded even if conversion
        /// fails. Each name/value pair is applied to the working root by
        /// TLODataConverter.ToTLORoot, which returns either the same root or a different instance.
        /// A different instance means the layout must be rebuilt, and every later pair is applied
        /// to that new root. At the end, the application's root is replaced only if the reference
        /// changed.
        /// </summary>
        private void HandleTLOPropertiesReaded(TLOPropertiesProtocol tloPropProt)
        {
            //store exact TLO value formular in TLORoot
            List<NameValuePair> tloProperties = tloPropProt.TLOProperties;
            
            // here we can log what we get from device for later discussons
            Storage.DataExporter.StoreTLOParams(Storage.DataExporter.TLO_PROP_LOG_PATH, tloProperties);

            try
            {
                // The working root starts as the application's current root; the local variable
                // may be rebound inside the loop.
                TLOData.TLORoot tloRoot = ((App)Application.Current).TLOData;
                TLOData.TLODataConverter tloDataConv = new TLOData.TLODataConverter();
                foreach (var nameValue in tloProperties)
                {
                    TLOData.TLORoot deserializedTLORoot = tloDataConv.ToTLORoot(tloRoot, nameValue);

                    // This is a reference comparison, not a value comparison: only a new root
                    // instance triggers the layout rebuild.
                    if (deserializedTLORoot != tloRoot)
                    {
                        //-------------------------------
                        // recreation on demand only
                        //-------------------------------
                        // we have to assure that the TLORoot was recreated because of Layout change
                        // enshure that we replace the root
                        //-------------------------------------------------
                        // we have to create the objects and replace it from Deserialized value.
                        // in case of layout the deserialized TexttInfo is the correct to create the Layout
                        tloRoot = deserializedTLORoot;
                        TLOData.TLOLayoutCreator tloLayout = new TLOData.TLOLayoutCreator();
                        // The element objects are first created from the new root's Layout
                        // description, replacing Objects wholesale. Only then are they filled from
                        // this pair's value, because filling needs the created elements.
                        tloRoot.Objects = tloLayout.CreateLayoutElementsFromDescription(tloRoot.Layout);
                        tloLayout.CreateLayoutElementsFromValue(tloRoot, nameValue.Value);
                    } 
                }

                // If every pair returned the existing root, the application root and the view
                // model's text are left as they are.
                if (((App)Application.Current).TLOData != tloRoot)
                {
                    // if reference not match for root, then we know, the value was replaced
                    ((App)Application.Current).TLOData = tloRoot;
                    DataConverter.TextConverter textConverter = new DataConverter.TextConverter();
                    // The text converter runs after the new root is stored in App.TLOData. The
                    // view model's text and communication description are then rebuilt for the
                    // replaced root.
                    MainViewModel.TextInfoEx = new Storage.TextInfoEx(textConverter.TLOTextToText());
                    MainViewModel.UpdateComDescription(); 
                }
                // -------------------------------------------------------
                MainViewModel.DeviceAvailable = true;

                // last but not least log the current run
                ((App)Application.Current).LogTLORoot();
            }
            catch (Exception ex)
            {
                // Any exception from the conversion, the layout creation or the view-model refresh
                // is shown with a localized caption and marks the device unavailable. LogTLORoot
                // is then skipped. If the exception occurs after the assignment to App.TLOData,
                // the replaced root stays in place.
                MessageBox.Show(ex.Message, _res.GetString("msgReadDataFailed"), MessageBoxButton.OK, MessageBoxImage.Hand);
                MainViewModel.DeviceAvailable = false;
            }
        }
        /// <summary>
        /// A successful write changes no state here. The echoed property list is only read into a
        /// local.
        /// </summary>
        private void HandleTLOPropertiesWritten(TLOPropertiesProtocol tloPropProt)
        {
            List<NameValuePair> tloProperties = tloPropProt.TLOProperties;
        }
        /// <summary>
        /// Parameter responses only have their errors logged; the returned command values are read
        /// but not processed further.
        /// </summary>
        private void HandleParameterResponse(TLOParameterProtocol tloParamProt)
        {
            List<ComJobCmdError> errList = tloParamProt.ErrList;
            List<NameValuePair> tloCommands = tloParamProt.TLOCommands;

            if (errList.Count != 0)
            {
                HandleCommunicationError(errList);
            }
            // now we do not have to take care about the sending commands
            // result handling
        }
        #endregion
        #region Private communication helper
        /// <summary>
        /// An empty list returns at once. Otherwise a description with a "Command:" and an "Error:"
        /// heading per entry is built, and the list itself is passed to
        /// DataExporter.StoreComJobError for the error log.
        /// </summary>
        private void HandleCommunicationError(List<ComJobCmdError> errList)
        {
            if (errList.Count == 0)
            {
                return;
            }

            StringBuilder errDescription = new StringBuilder();
            errDescription.AppendLine("Communication Errors:");
            foreach (ComJobCmdError comJobError in errList)
            {
                errDescription.AppendLine("Command: ");
                errDescription.AppendLine(comJobError.Cmd);
                errDescription.AppendLine("Error: ");
                errDescription.Append(comJobError.ErrMsg);
            }
            //we log the result
            Storage.DataExporter.StoreComJobError(Storage.DataExporter.TLO_ERR_LOG_PATH, errList);
        }
        /// <summary>
        /// Builds the write protocol for the send command. The current view-model text is converted
        /// to a TLOText, whose Name selects which entry under Objects is sent. The shared root is
        /// stamped with the local date and time and has LoadDefaults cleared.
        /// TLODataConverter.FromTLORoot then turns the four named root properties into the
        /// name/value pairs to transmit.
        /// </summary>
        public IComProtocolEx GetWriteTextComProtocol()
        {
            DataConverter.TextConverter textConverter = new DataConverter.TextConverter();
            TLOData.TLOText tloText = textConverter.TextToTLOText(MainViewModel.TextInfoEx.TextInfo);

            TLOPropertiesProtocol replaceTLOTextProtocol = new TLOPropertiesProtocol();
            replaceTLOTextProtocol.TransferMode = TransferMode.Write;

            TLOData.TLODataNameCreator tloDataNameCreator = new TLOData.TLODataNameCreator();
            // The order of the names is Time, Date, the text object, then LoadDefaults. The object
            // entry is formed as the created Objects name, a dot and the text's Name.
            List<string> propertyNames = new List<string>() {
                tloDataNameCreator.CreateTLOName("Time"),
                tloDataNameCreator.CreateTLOName("Date"),
                tloDataNameCreator.CreateTLOName("Objects") +"."+ tloText.Name,
                tloDataNameCreator.CreateTLOName("LoadDefaults"),
            };
            TLOData.TLORoot tloRoot = ((App)Application.Current).TLOData;
            // These assignments change the application's shared root, so the root held by App
            // keeps this date and time after the send. The date is year-month-day with hyphens,
            // and the time is in 24-hour hours:minutes:seconds.
            tloRoot.Date = System.DateTime.Now.ToString("yyyy-MM-dd");
            tloRoot.Time = System.DateTime.Now.ToString("HH:mm:ss");

            // LoadDefaults is cleared on the shared root before serialization, so this protocol
            // always sends false for it, whatever value it had before.
            tloRoot.LoadDefaults = false; // reset back always

            TLOData.TLODataConverter tloDataConverter = new TLOData.TLODataConverter();
            List<NameValuePair> deserialViewModelProp = tloDataConverter.FromTLORoot(tloRoot, propertyNames); //src data text shown ListData.Objects -->Value deserialized with serializer
            replaceTLOTextProtocol.TLOProperties = deserialViewModelProp;
            return replaceTLOTextProtocol;
        }
        /// <summary>
        /// Requests two entries by name only. No Value is set on either pair, and the transfer mode
        /// is Read, so the completion is routed to HandleTLOPropertiesReaded.
        /// </summary>
        private IComProtocolEx GetReadSettingsComProtocol()
        {
            TLOPropertiesProtocol readSettingsProtocol = new TLOPropertiesProtocol();
            readSettingsProtocol.TransferMode = TransferMode.Read;
            
            List<NameValuePair> readPropertyNames = new List<NameValuePair>()
            {
                new NameValuePair() {Name = "Root"},
                new NameValuePair() {Name = "?Root.Version"},
            };

            readSettingsProtocol.TLOProperties = readPropertyNames;
            return readSettingsProtocol;
        }
        /// <summary>
        /// This builder follows the same steps as the write builder, with three differences. The
        /// converted text's Value is replaced by a placeholder pattern, only Date, Time and the
        /// text object are named (in that order), and LoadDefaults is neither changed nor sent.
        /// </summary>
        public IComProtocolEx GetTimeShortComProtocol()
        {
            DataConverter.TextConverter textConverter = new DataConverter.TextConverter();
            TLOData.TLOText tloText = textConverter.TextToTLOText(MainViewModel.TextInfoEx.TextInfo);
            tloText.Value = "${hod}:${moh}";

            TLOPropertiesProtocol replaceTLOTextProtocol = new TLOPropertiesProtocol();
            replaceTLOTextProtocol.TransferMode = TransferMode.Write;

            TLOData.TLODataNameCreator tloDataNameCreator = new TLOData.TLODataNameCreator();
            List<string> propertyNames = new List<string>() {
                tloDataNameCreator.CreateTLOName("Date"),
                tloDataNameCreator.CreateTLOName("Time"),
                tloDataNameCreator.CreateTLOName("Objects") +"."+ tloText.Name,
            };
            TLOData.TLORoot tloRoot = ((App)Application.Current).TLOData;
            tloRoot.Date = System.DateTime.Now.ToString("yyyy-MM-dd");
            tloRoot.Time = System.DateTime.Now.ToString("HH:mm:ss");

            TLOData.TLODataConverter tloDataConverter = new TLOData.TLODataConverter();
            List<NameValuePair> deserialViewModelProp = tloDataConverter.FromTLORoot(tloRoot, propertyNames); //src data text shown ListData.Objects -->Value deserialized with serializer
            replaceTLOTextProtocol.TLOProperties = deserialViewModelProp;
            return replaceTLOTextProtocol;
        }
        /// <summary>
        /// Same as the time builder, but with a date placeholder pattern assigned to the text's
        /// Value and with Time named before Date.
        /// </summary>
        public IComProtocolEx GetDateShortComProtocol()
        {
            DataConverter.TextConverter textConverter = new DataConverter.TextConverter();
            TLOData.TLOText tloText = textConverter.TextToTLOText(MainViewModel.TextInfoEx.TextInfo);
            tloText.Value = "${ddm}.${moy}.${yoc}";

            TLOPropertiesProtocol replaceTLOTextProtocol = new TLOPropertiesProtocol();
            replaceTLOTextProtocol.TransferMode = TransferMode.Write;

            TLOData.TLODataNameCreator tloDataNameCreator = new TLOData.TLODataNameCreator();
            List<string> propertyNames = new List<string>() {
                tloDataNameCreator.CreateTLOName("Time"),
                tloDataNameCreator.CreateTLOName("Date"),
                tloDataNameCreator.CreateTLOName("Objects") +"."+ tloText.Name,
            };
            TLOData.TLORoot tloRoot = ((App)Application.Current).TLOData;
            tloRoot.Date = System.DateTime.Now.ToString("yyyy-MM-dd");
            tloRoot.Time = System.DateTime.Now.ToString("HH:mm:ss");

            TLOData.TLODataConverter tloDataConverter = new TLOData.TLODataConverter();
            List<NameValuePair> deserialViewModelProp = tloDataConverter.FromTLORoot(tloRoot, propertyNames); //src data text shown ListData.Objects -->Value deserialized with serializer
            replaceTLOTextProtocol.TLOProperties = deserialViewModelProp;
            return replaceTLOTextProtocol;
        }
#endregion

        /// <summary>
        /// These are sample inputs in the device's property-assignment syntax. TLOString5 is the
        /// one that TestTLODeserializer feeds to the serializer.
        /// </summary>
        private string TLOString1 = @"Root.Objects.Mainline = {
                                         Value = ""START""; 
                                         Locked = false; 
                                         Align = c; 
                                         Divider = 06; 
                                         Colors = { 
                                             Fg = 0x3F;
                                             Bg = 0x00; } 
                                         PFlag = true; 
                                         TaD = { 
                                         Stop = false; 
                                         Specified = { 
                                                    Time = 12:00:00; 
                                                    Date = Mi. 2020-01-01 W01; } } } } ";
        private string TLOString2 = @"Root.Objects.Mainline = {
                                         Divider = 06; 
                                         Colors = { 
                                             Fg = 0x3F;
                                             Bg = 0x00; } 
                                         PFlag = false; 
                                         TaD = { 
                                         Stop = false; 
                                         Specified = { 
                                                    Time = 12:00:00; 
                                                    Date = Mi. 2020-01-01 W01; } } } ";
        private string TLOString3 = @"Root.Objects.Mainline = {
                                         Divider = 06; 
                                         Colors = { 
                                             Fg = 0x3F;
                                             Bg = 0x00; } 
                                         } ";
        private string TLOString33 = @"Mainline = { Divider = 06  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOString34 = @"Mainline = { Divider = ""0{6}""  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOString35 = @"Mainline = { Divider = ""0 { 6}""  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOString36 = @"Mainline = { Divider = 06;Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOString4 = @"Colors = { Fg = 0x3F; Bg = 0x00; Colors = { Fg = 0x3F; Bg = 0x00; } }";
        private string TLOString5 = @"Root={Layout="""";Display={Luminosity={Manual=1;Smart=False;Smin=2;Smax=3;Bmin=4;Bmax=5;Epsilon=6;}Test=False;}Pages={P000={Duration=7;}P001={Duration=8;}P002={Duration=9;}}Appl=""MyApp"";Version=""RootTest"";Serial=123;More=False;LdDefs=True;Run=True;Time="""";Date="""";}";

        #region Error Test Strings
        /// <summary>
        /// These variants of the Mainline sample each change the punctuation, spacing or quoting of
        /// the sample above.
        /// </summary>
        private string TLOStringErr1 = @"Mainline = { Divider = 06 Colors = { Fg = 0x3F; Bg = 0x00; } } ";
        private string TLOStringErr2 = @"Mainline = { Divider = 06; Colors = Fg = 0x3F; Bg = 0x00; } } ";
        private string TLOStringErr3 = @"Mainline = { } Divider = 06; Colors = { Fg = 0x3F; Bg = 0x00; } } ";
        private string TLOStringErr4 = @"Mainline = { Divi  der = 06; Colors = { Fg = 0x3F; Bg = 0x00; } } ";
        private string TLOStringErr5 = @"Mainline = { Divider = ""0 { 6}"" a  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOStringErr6 = @"Mainline = { Divider = ""0 { 6}  ; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOStringErr7 = @"Mainline = { Divider = 06""; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOStringErr8 = @"Mainline = { Divider = """"06; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        private string TLOStringErr9 = @"Mainline = { Divider = ""a ""bc""; Colors = { Fg = 0x3F; Bg = 0x00  ; } } ";
        #endregion

        /// <summary>
        /// The sample is written through a StreamWriter using code page 1252 and flushed, so the
        /// bytes actually reach the MemoryStream. The stream is then rewound to position 0 so
        /// Deserialize reads from the first byte rather than from the end of the written data.
        /// </summary>
        private void TestTLODeserializer()
        {
            TLOData.TLODataSerializer tloDataSerializer = new TLOData.TLODataSerializer();
            MemoryStream memStream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(memStream, Encoding.GetEncoding(1252));
            streamWriter.Write(TLOString5);
            streamWriter.Flush();
            memStream.Seek(0, SeekOrigin.Begin);

            object rootTLO = tloDataSerializer.Deserialize(memStream, "", null);
        }
        /// <summary>
        /// Serializes one TLOText into a MemoryStream and reads the stream back as text with the
        /// serializer's own Encoding, so the bytes are decoded with the same encoding that was used
        /// to write them.
        /// </summary>
        private void TestTLOSerializer()
        {
            TLOData.TLODataSerializer tloDataSerializer = new TLOData.TLODataSerializer();
            MemoryStream memStream = new MemoryStream();

            TLOData.TLOText myText = new TLOData.TLOText() { Value = @"TEST Serialize", Name = "MyText" };
            tloDataSerializer.Serialize(memStream, myText);

            StreamReader sr = new StreamReader(memStream, tloDataSerializer.Encoding);
            string result = sr.ReadToEnd();
        }
        /// <summary>
        /// Builds a sample TLOText. The Colors entry has no new, so it sets Bg and Fg on the Colors
        /// object returned by the property instead of assigning a new object.
        /// </summary>
        private object GetTLOTreePart()
        {
            TLOData.TLOText myText = new TLOData.TLOText()
            {
                Name = "MYTextObj",
                Align = "c",
                Divider = 6,
                PFlag = true,
                Value = "Hello World",
                Colors = { Bg = 0x00, Fg = 0x3f },
            };

            return myText;
        }
        /// <summary>
        /// Feeds dotted names under Cfg.Usr to TLOParameterSerializer.Deserialize, with a fresh
        /// TLOUser as the target. Several values carry leading or trailing spaces, and some are
        /// quoted strings.
        /// </summary>
        private void TestTLOParamDeserialize()
        {            
            string modelPath = "Cfg.Usr";//model source !

            // test store model data        
            List<NameValuePair> nameValuePairList = new List<NameValuePair>()
            {
                new NameValuePair (){ Name = "Cfg.Usr.Defs.String.Value" ,Value = @"""START""" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.String.PFlag" ,Value = "true " },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Value",Value = "77" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Digits",Value = "11 "},
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Length",Value = " 12"},
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Sign",Value = " true"},
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Text.Inv",Value = @"""<invalid>""" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Number.Text.Gen",Value = @"""<generic>""" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Force.Copy",Value = "true" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Force.Updt",Value = "true" },
                new NameValuePair (){ Name = "Cfg.Usr.Defs.Align",Value = "c" },
                new NameValuePair (){ Name = "Cfg.Usr.StdObj.Kind" ,Value = "s" },
                new NameValuePair (){ Name = "Cfg.Usr.StdObj.Color" ,Value = "0x3F" },
                new NameValuePair (){ Name = "Cfg.Usr.StdObj.Width" ,Value = "40" },
                new NameValuePair (){ Name = "Cfg.Usr.StdObj.Name" ,Value = "Mainline"},
                new NameValuePair (){ Name = "Cfg.Usr.InfoText" ,Value = "Hallo"}};


            TLOParameter.TLOParameterSerializer tloParamSerializer = new TLOParameter.TLOParameterSerializer();
            // The path passed to Deserialize is Cfg, one level shorter than the Cfg.Usr prefix
            // that every name in the list carries.
            modelPath = "Cfg";//model source !
            TLOParameter.TLOUser tloUser = new TLOParameter.TLOUser();
            tloParamSerializer.Deserialize(nameValuePairList, modelPath, tloUser);
        }
        /// <summary>
        /// Fills the nested Force, Number, Text and String parts of a TLODefs and serializes them
        /// under the Cfg.Usr path into a name/value list.
        /// </summary>
        private void TestTLOParamSerialize()
        {
            string modelPath = "Cfg.Usr";//model source !

            TLOParameter.TLOParameterSerializer tloParamSerializer = new TLOParameter.TLOParameterSerializer();
            TLOParameter.TLODefs tloDefs = new TLOParameter.TLODefs();
            tloDefs.Align = "z";
            tloDefs.Force.Copy = true;
            tloDefs.Number.Digits = 3;
            tloDefs.Number.Length = 10;
            tloDefs.Number.Sign = true;
            tloDefs.Number.Text.Generic = "GENERIC";
            tloDefs.Number.Text.Invalid = "INVALID";
            tloDefs.Number.Value = "666";
            tloDefs.String.PFlag = true;
            tloDefs.String.Value = "Hello WORLD";
            List<NameValuePair> nameValuePairList = tloParamSerializer.Serialize(tloDefs, modelPath);
        }
        /// <summary>
        /// Runs a round trip through the converter. A Root value is parsed into a fresh root, two
        /// text objects are added by hand, the second one's foreground is changed, and the whole
        /// root is converted back to name/value pairs by asking FromTLORoot for the Root name.
        /// </summary>
        private void TestTLODataConverter()
        {
            TLOData.TLORoot deserialTLO = new TLOData.TLORoot();
            TLOData.TLODataConverter tloDataConverter = new TLOData.TLODataConverter();

            List<NameValuePair> nameValuePairList = new List<NameValuePair>()
            {
                new NameValuePair (){
                    Name="Root" ,
                    Value= "{Objects={MyText={Value=\"HELLO WORLD\";Align=l;Divider=0;Colors={Fg=0x00;Bg=0x00;}PFlag=False;}MyText2={Value=\"HELLO UNIVERSE\";Align=l;Divider=0;Colors={Fg=0x00;Bg=0x00;}PFlag=False;}}Layout=\"TEST\";Display={Luminosity={Manual=1;Smart=True;Smin=6;Smax=5;Bmin=4;Bmax=3;Epsilon=2;}Test=False;Enable=False;}Pages={P000={Duration=0;}P001={Duration=0;}P002={Duration=0;}}Appl=\"\";Version=\"\";Serial=0;More=False;LdDefs=False;Run=False;Time=\"\";Date=\"\";}" } };
            // This call passes the whole list, unlike HandleTLOPropertiesReaded, which calls
            // ToTLORoot with one pair at a time.
            deserialTLO = tloDataConverter.ToTLORoot(deserialTLO, nameValuePairList);

            TLOData.TLOText myText = new TLOData.TLOText() { Value = @"HELLO WORLD", Name = "MyText" };
            deserialTLO.Objects.Add(myText);
            myText = new TLOData.TLOText() { Value = @"HELLO UNIVERSE", Name = "MyText2" };
            deserialTLO.Objects.Add(myText);
            myText.Colors.Fg = 0xAD;
            List<string> propertyNames = new List<string>();

            TLOData.TLODataNameCreator tloDataNameCreator = new TLOData.TLODataNameCreator();
            propertyNames.Add("Root");
            nameValuePairList = tloDataConverter.FromTLORoot(deserialTLO, propertyNames);
        }
        /// <summary>
        /// Converts a value that starts with "Root=", then builds the layout three times with
        /// growing descriptions, where "|" separates entries. Each assignment replaces Objects, so
        /// only the two-entry layout remains when the values are filled in.
        /// </summary>
        private void TestTLODataConverter2()
        {          
            TLOData.TLORoot deserialTLO = new TLOData.TLORoot();
            TLOData.TLODataConverter tloDataConverter = new TLOData.TLODataConverter();

            List<NameValuePair> nameValuePairList = new List<NameValuePair>()
            {
                new NameValuePair (){
                    Name="Root" ,
                    Value=@"Root={Objects={MyText={Value=""HELLO WORLD"";Align=r;Divider=6;Colors={Fg=0x3F;Bg=0xAB;}PFlag=True;}MyText2={Value=""HELLO UNIVERSE"";}}}" } };
            TLOData.TLORoot deserialTLO2 = tloDataConverter.ToTLORoot(deserialTLO, nameValuePairList);
            deserialTLO.GetHashCode();
            deserialTLO2.GetHashCode();

            // here we have to create all tlo objects from text
            TLOData.TLOLayoutCreator tloLayout = new TLOData.TLOLayoutCreator();
            deserialTLO2.Objects = tloLayout.CreateLayoutElementsFromDescription("");
            deserialTLO2.Objects = tloLayout.CreateLayoutElementsFromDescription("MyText:s:38:0");
            deserialTLO2.Objects = tloLayout.CreateLayoutElementsFromDescription("MyText:s:38:0|MyText2:s:27:1");
            // The layout is filled from the same value string that was converted above, the same
            // order of steps that HandleTLOPropertiesReaded uses after a root is recreated.
            tloLayout.CreateLayoutElementsFromValue(deserialTLO2, nameValuePairList[0].Value);
        }
        /// <summary>
        /// Calls HandleTransmissionCompleted directly with a Read-mode properties protocol holding
        /// one Root pair, so the same path as a real device read runs: disconnect if connected, the
        /// CommunicationCompleted event, and HandleTLOPropertiesReaded. ComHandler and
        /// MainViewModel must be set, because that path reads both.
        /// </summary>
        private void TestTransmissionCompletedForData()
        {
            TLOPropertiesProtocol tloPropertiesProt = new TLOPropertiesProtocol();
            tloPropertiesProt.TransferMode = TransferMode.Read;
            List<NameValuePair> tloProperties = new List<NameValuePair>();
            tloPropertiesProt.TLOProperties = tloProperties;
            tloProperties.Add(new NameValuePair() { Name = "Root", Value = "Root={Serial=777;More=true;LdDefs=true;Run=true;Time=\"\";Date=\"\";Objects={MyText={Value=\"HELLO WORLD\";Align=r;Divider=7;Colors={Fg=0x3F;Bg=0xAB;}PFlag=True;}MyText2={Value=\"HELLO UNIVERSE\";Align=l;Divider=0;Colors={Fg=0x00;Bg=0x00;}PFlag=False;}}Layout=\"MyText:s:38:0|MyText2:s:27:1\";Display={Luminosity={Manual=1;Smart=True;Smin=6;Smax=5;Bmin=4;Bmax=3;Epsilon=2;}Test=False;Enable=False;}Pages={P000={Duration=1;}P001={Duration=2;}P002={Duration=3;}}Appl=\"TEST-DATA\";Version=\"123\";}" });
            HandleTransmissionCompleted(this, new TransmissionCompletedEventArgs(tloPropertiesProt));
        }
        /// <summary>
        /// Deserializes a reply in the Failure format and casts the result to TLOFailure. An
        /// InvalidOperationException raised during deserialization is caught and ignored.
        /// </summary>
        private void TestDeserializeError()
        {
            // send for auto generated file // result
            string result = @"Failure = {
				Message00 = "" Invalid property name \""hallo\"" [RW] "";
				Message01 = "" Can't find property \""hallo\"" "";
				Message02 = "" There is a problem with property \""hallo\"" "";
				Error = {
					Input = ""hallo"";
				}
				Char = '=';
			}";

            // The stream is prepared the same way as in TestTLODeserializer: written with code
            // page 1252, flushed, and rewound to position 0 before deserializing.
            TLOData.TLODataSerializer tloDataSerializer = new TLOData.TLODataSerializer();
            MemoryStream memStream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(memStream, Encoding.GetEncoding(1252));
            streamWriter.Write(result);
            streamWriter.Flush();
            memStream.Seek(0, SeekOrigin.Begin);
            try {
                TLOData.TLOFailure rootTLO = (TLOData.TLOFailure)tloDataSerializer.Deserialize(memStream, "", null);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
