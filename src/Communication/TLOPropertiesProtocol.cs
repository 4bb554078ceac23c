/*
 * Reads or writes device properties over a serial link as plain text jobs, one per entry of
 * TLOProperties. A write sends "name=value" followed by a read of the same name, a read sends
 * "name;", and each goes out as a TLOPropertyComJob. When the dispatcher finishes, every reply is
 * offered to TLODataSerializer. If a reply deserializes as a TLOFailure, its message lines are
 * recorded in ErrList against the command. In Read mode the replies that are not failures replace
 * TLOProperties.
 */
using System.Collections.Generic;
using System.Text;
using TLOEditor.Properties;

namespace TLOEditor.Communication
{
    /// <summary>
    /// TLOPropertiesProtocol
    /// </summary>
    class TLOPropertiesProtocol : ComProtocolExBase
    {
        // ERRORRESPONSE and TLO User Manual infering that error strings end with
        // this eot
        const string TX_EOT = "\r\n";

        /// <summary>
        /// Jobs of the current transfer, kept so the validators can read each reply after the
        /// dispatcher finishes.
        /// </summary>
        private List<ComJob> _comJobs = new List<ComJob>();

        /// <summary>
        /// Input for building commands and, after a read, the output.
        /// </summary>
        private List<NameValuePair> _tloProperties = new List<NameValuePair>();

        private List<ComJobCmdError> _errList = new List<ComJobCmdError>();

        /// <summary>
        /// Ctor
        /// </summary>
        public TLOPropertiesProtocol()
        {
            // Commands are encoded with the SerialCodePage setting, and the same page is passed to
            // each job.
            _codePage = Settings.Default.SerialCodePage;
            TransferMode = TransferMode.Write;
        }

        /// <summary>
        /// TLOProperties
        /// </summary>
        public List<NameValuePair> TLOProperties
        {
            get
            {
                return _tloProperties;
            }
            set
            {
                _tloProperties = value;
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
            // Cleared before each build so a transfer starts without earlier errors or jobs.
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

            // Replies are validated even if the base result is not Success. Result is only
            // replaced when validation fails, so a base failure is kept when validation passes.
            TransferResult finalizeResult = TransferResult.Success;
            if (TransferMode == TransferMode.Write)
            {
                finalizeResult = ValidateWriteResponse();
            }
            else if (TransferMode == TransferMode.Read)
            {
                finalizeResult = ValidateReadResponse();
            }
            else
            {
                throw new System.NotSupportedException("TransferMode " + TransferMode.ToString());
            }

            if (finalizeResult != TransferResult.Success)
            {
                Result = finalizeResult;
            }
        }

        /// <summary>
        /// ComJobDispatcher_TimedOut
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ComJobDispatcher_TimedOut(object sender, ComJobDispatcherArgs e)
        {
            TLOPropertyComJob comJob = e.ComJob as TLOPropertyComJob;
            if (comJob != null)
            {
                // Decoded only for the command text of the Timeout entry; jobs of other types add
                // nothing.
                var decodedJob = ComJobDecoder.DecodeComJob(comJob);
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
            base.ComJobDispatcher_ComJobFinished(sender, e);
        }

        /// <summary>
        /// CreateComJobList
        /// </summary>
        private List<ComJob> CreateComJobList()
        {
            _comJobs.Clear();

            foreach (var tloCmd in TLOProperties)
            {
                string cmd = "";
                // the write command
                if (TransferMode == TransferMode.Write)
                {
                    // The value carries its own end (";" or "}"), so the write is followed by a
                    // read of the same name, whose reply completes the job: name "A", value "1;"
                    // gives "A=1;A;".
                    cmd += tloCmd.Name + "=" + tloCmd.Value + tloCmd.Name + ";";
                }
                // the read command
                if (TransferMode == TransferMode.Read)
                {
                    // Read command: name "A" gives "A;". ValidateReadResponse strips the last
                    // character again to recover the name.
                    cmd += tloCmd.Name + ";";
                }

                // The job is given the code page as well, and the protocol timeout is set on it
                // before it is queued.
                TLOPropertyComJob job = new TLOPropertyComJob(Encoding.GetEncoding(_codePage).GetBytes(cmd), _codePage);
                job.ResponseToutms = ResponseToutms;
                _comJobs.Add(job);
            }

            return _comJobs;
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

        #region Read/Write Response Validation

        /// <summary>
        /// ValidateWriteResponse
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateWriteResponse()
        {
            TransferResult transferResult = TransferResult.Success;

            // Every job is checked, so all failures are listed; one is enough for TxAckErr.
            foreach (var job in _comJobs)
            {
                var decodedJob = ComJobDecoder.DecodeComJob(job as TLOPropertyComJob);

                // Try to decode ERROR response
                string err = ParseResponseError(decodedJob.Response);
                if (err != null)
                {
                    AddError(decodedJob.Data, err);
                    transferResult = TransferResult.TxAckErr;
                }
            }

            return transferResult;
        }

        /// <summary>
        /// ValidateReadResponse
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateReadResponse()
        {
            TransferResult transferResult = TransferResult.Success;

            List<NameValuePair> readPropertys = new List<NameValuePair>();

            foreach (var job in _comJobs)
            {
                var decodedJob = ComJobDecoder.DecodeComJob(job as TLOPropertyComJob);

                // Try to decode ERROR response
                string err = ParseResponseError(decodedJob.Response);
                if (err != null)
                {
                    AddError(decodedJob.Data, err);
                    transferResult = TransferResult.TxAckErr;
                }
                else
                {
                    // Name is the command minus its final ";", so "A;" gives "A". The value is the
                    // whole decoded reply, with no further parsing.
                    NameValuePair readProperty = new NameValuePair
                    {
                        Name = decodedJob.Data.Substring(0, decodedJob.Data.Length - 1),
                        Value = decodedJob.Response
                    };
                    readPropertys.Add(readProperty);

                }
            }
            // Failed reads are left out, so TLOProperties shrinks to the properties that answered
            // without a failure, and later transfers build from that list.
            TLOProperties = readPropertys;
            return transferResult;
        }

        #endregion

        #region Response Parser

        private string ParseResponseError(string response)
        {
            // The reply is treated as serialized TLO data: it counts as an error only when it
            // deserializes to a TLOFailure.
            TLOEditor.Components.TLOData.TLODataSerializer ser = new Components.TLOData.TLODataSerializer { Encoding = System.Text.Encoding.GetEncoding(1252) };
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // The reply is re-encoded as code page 1252 and read back in the same code page when
            // the failure object is deserialized.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(ms, System.Text.Encoding.GetEncoding(1252));
            sw.Write(response);
            sw.Flush();
            // Rewind so the deserializer reads from the start of what was just written.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            try
            {
                TLOEditor.Components.TLOData.TLOFailure failure = ser.Deserialize(ms, "", null) as TLOEditor.Components.TLOData.TLOFailure;
                // Data of any other type deserializes but is not a failure, so null here means no
                // error.
                if (failure == null)
                {
                    return null;
                }

                StringBuilder sb = new StringBuilder();
                // Each non-empty message slot, 00 to 05, becomes one line of the error text, in
                // slot order.
                if (failure.Message00 != "")
                {
                    sb.AppendLine(failure.Message00);
                }
                if (failure.Message01 != "")
                {
                    sb.AppendLine(failure.Message01);
                }
                if (failure.Message02 != "")
                {
                    sb.AppendLine(failure.Message02);
                }
                if (failure.Message03 != "")
                {
                    sb.AppendLine(failure.Message03);
                }
                if (failure.Message04 != "")
                {
                    sb.AppendLine(failure.Message04);
                }
                if (failure.Message05 != "")
                {
                    sb.AppendLine(failure.Message05);
                }
                return sb.ToString();
            }
            catch (System.InvalidOperationException)
            {
                // An InvalidOperationException from deserialization is also read as no error.
                return null;

            }
            catch (System.Exception ex)
            {
                // Any other exception becomes an error text holding the reply and the exception
                // message, so the job counts as failed.
                return "ParseResponseError failed for resonse: " + response + TX_EOT + ex.Message;
            }
        }
        #endregion
    }
}
