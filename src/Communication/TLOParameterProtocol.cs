/*
 * Reads or writes named device parameters over a serial link by wrapping "get"/"set" commands in a
 * monitor session. Each transfer sends "+++MONITOR+++", one command per entry of TLOCommands, and
 * "End", every line ending in "\r\n". The first two kinds wait for ">>>", the last for "<<<". When
 * the dispatcher finishes, the entry step is checked first, then the command replies for the
 * current mode, then the quit step, and failures go into ErrList with the command text. In Read
 * mode the parsed name/value pairs replace TLOCommands.
 */
using TLOEditor.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TLOEditor.Communication
{
    /// <summary>
    /// TLOParameterProtocol
    /// </summary>
    class TLOParameterProtocol : ComProtocolExBase
    {
        // ERRORRESPONSE and TLO User Manual infering that error strings end with
        // this eot
        const string TX_EOT = "\r\n";
        /// <summary>
        /// Reply end awaited after the monitor entry and after each get/set command.
        /// </summary>
        const string RX_EOT = ">>>";
        /// <summary>
        /// Reply end awaited after "End". In read replies it marks where the "name=value" text
        /// starts, and it is removed from error text.
        /// </summary>
        const string RESPONSE_TOKEN = "<<<";

        // tlo set command
        const string WRITE_CMD = "set";
        // tlo get command
        const string READ_CMD = "get";

        /// <summary>
        /// Per-command jobs of this transfer, the full list handed to the channel, and the fixed
        /// entry and quit jobs built once in the constructor and added to every transfer.
        /// </summary>
        private List<ComJob> _tloCmdComJobs = new List<ComJob>();
        private List<ComJob> _comJobs = new List<ComJob>();
        private List<ComJob> _enterMonitorComJobs = new List<ComJob>();
        private List<ComJob> _quitMonitorComJobs = new List<ComJob>();

        /// <summary>
        /// Input for building commands and, after a read, the output; see ValidateReadResponse.
        /// </summary>
        private List<NameValuePair> _tloCommands = new List<NameValuePair>();

        private List<ComJobCmdError> _errList = new List<ComJobCmdError>();

        /// <summary>
        /// Ctor
        /// </summary>
        public TLOParameterProtocol()
        {
            // The SerialCodePage setting encodes commands and terminators and is passed when
            // replies are decoded.
            _codePage = Settings.Default.SerialCodePage;
            TransferMode = TransferMode.Write;
            // The entry and quit jobs exist before any transfer, so CreateComJobList only has to
            // add them.
            InitEnterMonitorComJobs();
            InitQuitMonitorComJobs();
        }

        /// <summary>
        /// TLOCommands
        /// </summary>
        public List<NameValuePair> TLOCommands
        {
            get
            {
                return _tloCommands;
            }
            set
            {
                _tloCommands = value;
            }
        }

        /// <summary>
        /// ErrList
        /// </summary>
        public List<ComJobCmdError> ErrList
        {
            get
            {
                return _errList;
            }
        }

        /// <summary>
        /// SetComChannelsHook
        /// </summary>
        protected override void SetComChannelsHook()
        {
            // optimisation for read default is zero, which
            // means all available bytes are used.
            ComChannels[0].PacketSize = PacketSize;

            _errList.Clear();
            // _comJobs must be empty here because CreateComJobList appends to it without clearing
            // it.
            _comJobs.Clear();
            ComChannels[0].JobList = CreateComJobList();
            ProgressAvailable = true;
        }

        /// <summary>
        /// ComJobDispatcher_FinishedHook
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="error"></param>
        protected override void ComJobDispatcher_FinishedHook(object sender, out string error)
        {
            base.ComJobDispatcher_FinishedHook(sender, out error);

            // Each stage runs only if the previous ones succeeded, except the quit check, which
            // also runs after a failed command check.
            if (Result != TransferResult.Success)
            {
                return;
            }

            Result = ValidateEnterMonitor();
            if (Result != TransferResult.Success)
            {
                return;
            }

            if (TransferMode == TransferMode.Write)
            {
                Result = ValidateWriteResponse();
            }
            else if (TransferMode == TransferMode.Read)
            {
                Result = ValidateReadResponse();
            }
            else
            {
                throw new System.NotSupportedException("TransferMode");
            }

            TransferResult finalizeResult = ValidateQuitMonitor();
            // A quit error only shows when everything before it succeeded; otherwise the earlier
            // error stays. E.g. write TxAckErr and quit Success leave TxAckErr.
            Result = (Result == TransferResult.Success) ? finalizeResult : Result;
        }

        /// <summary>
        /// ComJobDispatcher_TimedOut
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ComJobDispatcher_TimedOut(object sender, ComJobDispatcherArgs e)
        {
            MultiEotResponseComJob comJob = e.ComJob as MultiEotResponseComJob;
            if (comJob != null)
            {
                // Only the command text is needed for the Timeout entry. The entry and quit jobs
                // are MultiEot jobs too, so their timeouts are listed as well.
                var decodedJob = ComJobDecoder.DecodeComJob(comJob, TX_EOT, _codePage);
                AddError(decodedJob.Data, "Timeout");
            }
        }

        /// <summary>
        /// BytesToReceive
        /// </summary>
        public override int BytesToReceive
        {
            get
            {
                return base.BytesToTransmit;
            }
        }

        /// <summary>
        /// ComJobDispatcher_ComJobFinished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ComJobDispatcher_ComJobFinished(object sender, ComJobDispatcherArgs e)
        {
        }

        /// <summary>
        /// CreateComJobList
        /// </summary>
        private List<ComJob> CreateComJobList()
        {
            _tloCmdComJobs.Clear();

            // Enter Monitor Mode
            _comJobs.AddRange(_enterMonitorComJobs);

            // Commands are built as "set NAME VALUE" in Write mode and "get NAME" in Read mode;
            // name "baud" with value "9600" gives "set baud 9600". The "\r\n" is added by
            // ToMultiEotResponseComJob.
            foreach (var tloCmd in TLOCommands)
            {
                string cmd = "";
                // the write command
                if (TransferMode == TransferMode.Write)
                {
                    cmd += WRITE_CMD + " " + tloCmd.Name + " " + tloCmd.Value;
                }
                // the read command
                if (TransferMode == TransferMode.Read)
                {
                    cmd += READ_CMD + " " + tloCmd.Name;
                }

                var multiEot = new string[] { RX_EOT };
                MultiEotResponseComJob job = ToMultiEotResponseComJob(cmd, multiEot);
                _tloCmdComJobs.Add(job);
            }
            // _tloCmdComJobs holds just the command jobs, so the validators can check them apart
            // from the entry and quit jobs.
            _comJobs.AddRange(_tloCmdComJobs);

            // Quit Monitor Mode
            _comJobs.AddRange(_quitMonitorComJobs);


            return _comJobs;
        }

        /// <summary>
        /// InitEnterMonitorComJobs
        /// </summary>
        private void InitEnterMonitorComJobs()
        {
            _enterMonitorComJobs.Clear();

            // Enter Monitor Mode
            var multiEot = new string[] { RX_EOT/* ">>>" */ };
            MultiEotResponseComJob job = ToMultiEotResponseComJob("+++MONITOR+++", multiEot);
            _enterMonitorComJobs.Add(job);

        }

        /// <summary>
        /// InitQuitMonitorComJobs
        /// </summary>
        private void InitQuitMonitorComJobs()
        {
            _quitMonitorComJobs.Clear();

            // Quit Monitor Mode
            var multiEot = new string[] { RESPONSE_TOKEN/* "<<<" */ };
            MultiEotResponseComJob job = ToMultiEotResponseComJob("End", multiEot);
            _quitMonitorComJobs.Add(job);
        }


        /// <summary>
        /// AddError
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="errMsg"></param>
        private void AddError(string cmd, string errMsg)
        {
            ComJobCmdError err = new ComJobCmdError(cmd, errMsg);
            _errList.Add(err);
        }

        /// <summary>
        /// ToMultiEotResponseComJob
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="multiEot"></param>
        /// <returns></returns>
        private MultiEotResponseComJob ToMultiEotResponseComJob(string cmd, string[] multiEot)
        {
            // Encodes cmd plus "\r\n" as the payload and each terminator in the same code page,
            // and sets the protocol's reply timeout on the job. For the entry and quit jobs this
            // runs in the constructor, with the timeout value current at that time.
            var job = new MultiEotResponseComJob(Encoding.GetEncoding(_codePage).GetBytes(cmd + TX_EOT));

            foreach (string eot in multiEot)
            {
                job.ResponseMultiEot.Add(Encoding.GetEncoding(_codePage).GetBytes(eot));
            }
            job.ResponseToutms = ResponseToutms;

            return job;
        }

        #region Read/Write Response Validation

        /// <summary>
        /// ValidateWriteResponse
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateWriteResponse()
        {
            foreach (var job in _tloCmdComJobs)
            {
                var decodedJob = ComJobDecoder.DecodeComJob(job as MultiEotResponseComJob, TX_EOT, _codePage);


                // A reply that is exactly the echoed command plus "\r\n" counts as accepted. Any
                // other reply is searched for the error block; a different reply without that
                // block adds no entry.
                if (decodedJob.Response != decodedJob.Data + TX_EOT)
                {
                    string cmdError = ParseCmdError(decodedJob.Response);
                    if (cmdError != null)
                    {
                        AddError(decodedJob.Data, cmdError);
                    }
                }
            }

            // Any entry in the list, including timeout entries added during this transfer, gives
            // TxAckErr.
            if (_errList.Count != 0)
            {
                return TransferResult.TxAckErr;
            }

            return TransferResult.Success;
        }

        /// <summary>
        /// ValidateReadResponse
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateReadResponse()
        {
            TransferResult result = TransferResult.Success;

            List<NameValuePair> readParas = new List<NameValuePair>();

            foreach (var job in _tloCmdComJobs)
            {
                var decodedJob = ComJobDecoder.DecodeComJob(job as MultiEotResponseComJob, TX_EOT, _codePage);

                // result holds the status of the last failing job: an error after an invalid echo
                // gives TxAckErr, and the reverse order gives RxInvalidData.
                string cmdError = ParseCmdError(decodedJob.Response);
                if (cmdError != null)
                {
                    AddError(decodedJob.Data, cmdError);
                    result = TransferResult.TxAckErr;
                }
                else
                {
                    string cmdEcho = "";
                    // The reply must begin with the command text. A reply shorter than the command
                    // can't, so cmdEcho stays empty and the echo check fails.
                    if (decodedJob.Response.Length >= decodedJob.Data.Length)
                    {
                        cmdEcho = decodedJob.Response.Substring(0, decodedJob.Data.Length);
                    }
                    if (cmdEcho == decodedJob.Data)
                    {
                        // For "get baud", the reply "get baud\r\n<<<baud=9600\r\n" yields the pair
                        // baud / 9600.
                        string paraValue = ParseResponseValue(decodedJob.Response);
                        if (paraValue != null)
                        {
                            NameValuePair readPara = new NameValuePair
                            {
                                Name = ReadCommandToParameterName(decodedJob.Data),
                                Value = paraValue
                            };
                            readParas.Add(readPara);
                        }
                        else
                        {
                            AddError(decodedJob.Data, "Invalid Format\r\n" + decodedJob.Response);
                            result = TransferResult.RxInvalidData;
                        }
                    }
                    else
                    {
                        AddError(decodedJob.Data, "Invalid Echo\r\n" + decodedJob.Response);
                        result = TransferResult.RxInvalidData;
                    }
                }
            }
            // Only successfully read pairs survive, so failed names drop out of TLOCommands and
            // later transfers build their commands from this shorter list.
            TLOCommands = readParas;

            return result;
        }

        /// <summary>
        /// ValidateEnterMonitor
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateEnterMonitor()
        {
            TransferResult transferResult = TransferResult.Success;

            foreach (var job in _enterMonitorComJobs)
            {
                // Only jobs that are part of the current job list are checked.
                if (!_comJobs.Contains(job))
                {
                    continue;
                }

                var decodedJob = ComJobDecoder.DecodeComJob(job as MultiEotResponseComJob, TX_EOT, _codePage);

                // Try to decode ERROR response
                string cmdError = ParseCmdError(decodedJob.Response);
                if (cmdError != null)
                {
                    AddError(decodedJob.Data, cmdError);
                    transferResult = TransferResult.TxAckErr;
                }
            }

            return transferResult;
        }

        /// <summary>
        /// ValidateQuitMonitor
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateQuitMonitor()
        {
            TransferResult transferResult = TransferResult.Success;

            foreach (var job in _quitMonitorComJobs)
            {
                if (!_comJobs.Contains(job))
                {
                    continue;
                }

                var decodedJob = ComJobDecoder.DecodeComJob(job as MultiEotResponseComJob, TX_EOT, _codePage);

                // Try to decode ERROR response
                string cmdError = ParseCmdError(decodedJob.Response);
                if (cmdError != null)
                {
                    AddError(decodedJob.Data, cmdError);
                    transferResult =  TransferResult.TxAckErr;
                }
            }

            return transferResult;
        }

        #endregion

        #region Response Parser

        private string ParseCmdError(string response)
        {
            string err = null;

            // The error block starts at this marker. E.g. "x<<<--= ERROR =--\r\nUnknown\r\n<<<"
            // gives "Unknown": text before the marker is dropped, the marker and every "<<<" are
            // removed, and CR/LF are trimmed from both ends.
            string eot = "<<<--= ERROR =--\r\n";
            int idxEot = response.IndexOf(eot);
            if (idxEot >= 0)
            {
                err = response.Substring(idxEot, response.Length - idxEot);
                err = err.Replace(eot, "");
                err = err.Replace(RESPONSE_TOKEN, "");
                err = err.Trim(new char[] { '\r', '\n' });
            }

            return err;
        }

        private string ParseResponseValue(string response)
        {
            // strip TLO response prefix
            int index = response.IndexOf(RESPONSE_TOKEN);
            // Text before the first "<<<", such as the echo, is discarded; no "<<<" means no
            // value.
            if (index < 0)
            {
                return null;
            }
            response = response.Substring((index + RESPONSE_TOKEN.Length));

            // strip EOT
            index = response.IndexOf(TX_EOT);
            {
                // The value ends at the first "\r\n" after the token; without one the reply is
                // rejected.
                if (index < 0)
                {
                    return null;
                }
                response = response.Substring(0, index);
            }

            // Split response into key/value pair
            string[] keyValue = response.Split(new char[] { '=' });
            // Exactly one '=' is required, so a value that itself contains '=' is rejected and
            // reported as Invalid Format. The part after the '=' is trimmed.
            if (keyValue.Length != 2)
            {
                return null;
            }

            return keyValue[1].Trim();
        }

        private string ReadCommandToParameterName(string command)
        {
            // Strips a leading "get" and the spaces around the rest: "get baud" becomes "baud".
            if (command.IndexOf(READ_CMD) == 0)
            {
                command = command.Substring(READ_CMD.Length);
            }

            return command.Trim();
        }
        #endregion
    }
}
