/*
 * Writes a network configuration to a device as a list of text commands over one com channel.
 * SetComChannelsHook clears the error and job lists and builds the jobs from ConfigData. These are
 * "set" lines for the WLAN and/or Ethernet settings, then host name and alias, each waiting for a
 * "<<EOT" reply, and a final "reset" that expects no reply. When the dispatcher finishes, each
 * reply starting with "ERROR:" is recorded in ErrList with its command, as are timeouts. Only
 * TransferMode.Write is handled; a finish in any other mode throws NotSupportedException.
 */
using System.Collections.Generic;
using TLOEditor.Properties;
using System.Text;

namespace TLOEditor.Communication
{
    /// <summary>
    /// TLONetConfigProtocol
    /// </summary>
    class TLONetConfigProtocol : ComProtocolExBase
    {
        /// <summary>
        /// Reply terminator awaited after every set command; also handed to ComJobDecoder whenever
        /// a job is decoded.
        /// </summary>
        const string WRITE_EOT = "<<EOT";

        /// <summary>
        /// Jobs of the current transfer, kept after sending so ValidateWriteResponse can read their
        /// replies.
        /// </summary>
        private List<ComJob> _comJobs = new List<ComJob>();

        /// <summary>
        /// Command/message pairs collected from timeouts and ERROR replies; cleared at the start of
        /// each transfer.
        /// </summary>
        private List<ComJobCmdError> _errList = new List<ComJobCmdError>();

        /// <summary>
        /// Ctor
        /// </summary>
        public TLONetConfigProtocol()
        {
            // The code page from the NetCodePage setting encodes commands and terminators and is
            // also passed when replies are decoded.
            _codePage = Settings.Default.NetCodePage;
            TransferMode = TransferMode.Write;
        }

        /// <summary>
        /// ConfigData
        /// </summary>
        public TLOTcpConfigData ConfigData
        {
            get;
            set;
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

            // Both lists are cleared before CreateComJobList runs, so errors and jobs of an
            // earlier transfer do not carry over. ConfigData must be set by this point.
            _errList.Clear();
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

            // A failed transfer keeps the base result, and its replies are not checked.
            if (Result != TransferResult.Success)
            {
                return;
            }

            if (TransferMode == TransferMode.Write)
            {
                // All replies may have arrived and still carry device errors; this turns those
                // into TxAckErr.
                Result = ValidateWriteResponse();
            }
            else if (TransferMode == TransferMode.Read)
            {
                throw new System.NotSupportedException("TransferMode " + TransferMode.ToString());
            }
            else
            {
                throw new System.NotSupportedException("TransferMode " + TransferMode.ToString());
            }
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
                // The timed-out job is decoded only to get its command text for the error entry.
                // Jobs of other types, such as the final reset, add no entry.
                var decodedJob = ComJobDecoder.DecodeComJob(comJob, WRITE_EOT, _codePage);
                AddError(decodedJob.Data, "Timeout");
            }
        }

        /// <summary>
        /// ComJobDispatcher_ComJobFinished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ComJobDispatcher_ComJobFinished(object sender, ComJobDispatcherArgs e)
        {
            // Adds nothing to the base per-job handling.
            base.ComJobDispatcher_ComJobFinished(sender, e);
        }

        /// <summary>
        /// BytesToReceive
        /// </summary>
        public override int BytesToReceive
        {
            get
            {
                // Reception progress is reported from the transmit counters, so BytesToReceive and
                // BytesReceived follow the bytes sent.
                return base.BytesToTransmit;
            }
        }

        /// <summary>
        /// BytesReceived
        /// </summary>
        public override int BytesReceived
        {
            get
            {
                return base.BytesTransmitted;
            }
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
        /// CreateComJobList
        /// </summary>
        private List<ComJob> CreateComJobList()
        {
            _comJobs.Clear();

            // Job order is WLAN settings, Ethernet settings, host name, alias, reset; ALL sends
            // both interface groups in that order.
            MultiEotResponseComJob job;

            if (ConfigData.Interface == NetConfigData.ConfigInterface.WLAN ||
                ConfigData.Interface == NetConfigData.ConfigInterface.ALL)
            {
                // The mode is always sent first, as its enum name, e.g. "set wlan.mode
                // STATIC\r\n".
                job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "mode", ConfigData.WlanMode.ToString()));
                _comJobs.Add(job);

                // In STATIC mode each of the five address fields is sent even when empty, e.g.
                // "set wlan.dns1 \r\n". In DHCP mode only non-empty fields are sent. In a mode
                // that is neither, no address field is sent.
                if (ConfigData.WlanMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.WlanMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.WlanDns1)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "dns1", ConfigData.WlanDns1));
                    _comJobs.Add(job);
                }

                if (ConfigData.WlanMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.WlanMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.WlanDns2)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "dns2", ConfigData.WlanDns2));
                    _comJobs.Add(job);
                }

                if (ConfigData.WlanMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.WlanMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.WlanGateway)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "gateway", ConfigData.WlanGateway));
                    _comJobs.Add(job);
                }

                if (ConfigData.WlanMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.WlanMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.WlanNetmask)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "netmask", ConfigData.WlanNetmask));
                    _comJobs.Add(job);
                }

                if (ConfigData.WlanMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.WlanMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.WlanIP)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "ip", ConfigData.WlanIP));
                    _comJobs.Add(job);
                }

                // Passphrase and SSID are always sent; both go in quotes so spaces inside them stay
                // one value.
                job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "passphrase", "\"" + ConfigData.WlanPassphrase + "\""));
                _comJobs.Add(job);

                job = new MultiEotResponseComJob(EncodeSetCmd("wlan", "ssid", "\"" + ConfigData.WlanSSID + "\""));
                _comJobs.Add(job);
            }

            if (ConfigData.Interface == NetConfigData.ConfigInterface.ETH ||
                ConfigData.Interface == NetConfigData.ConfigInterface.ALL)
            {
                job = new MultiEotResponseComJob(EncodeSetCmd("eth", "mode", ConfigData.EthMode.ToString()));
                _comJobs.Add(job);

                // Same rule as the WLAN block: all fields for STATIC, only non-empty ones for
                // DHCP.
                if (ConfigData.EthMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.EthMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.EthDns1)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("eth", "dns1", ConfigData.EthDns1));
                    _comJobs.Add(job);
                }

                if (ConfigData.EthMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.EthMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.EthDns2)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("eth", "dns2", ConfigData.EthDns2));
                    _comJobs.Add(job);
                }

                if (ConfigData.EthMode == NetConfigData.IP_MODE.STATIC ||
                                    (ConfigData.EthMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.EthGateway)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("eth", "gateway", ConfigData.EthGateway));
                    _comJobs.Add(job);
                }

                if (ConfigData.EthMode == NetConfigData.IP_MODE.STATIC ||
                    (ConfigData.EthMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.EthNetmask)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("eth", "netmask", ConfigData.EthNetmask));
                    _comJobs.Add(job);
                }

                if (ConfigData.EthMode == NetConfigData.IP_MODE.STATIC ||
                                                    (ConfigData.EthMode == NetConfigData.IP_MODE.DHCP && !string.IsNullOrEmpty(ConfigData.EthIP)))
                {
                    job = new MultiEotResponseComJob(EncodeSetCmd("eth", "ip", ConfigData.EthIP));
                    _comJobs.Add(job);
                }
            }

            // Host name and alias are sent for every interface, after its address settings; the
            // alias goes in quotes, as the SSID, so spaces inside it stay one value.
            job = new MultiEotResponseComJob(EncodeSetCmd(null, "hostname", ConfigData.HostName));
            _comJobs.Add(job);

            job = new MultiEotResponseComJob(EncodeSetCmd(null, "alias", "\"" + ConfigData.Alias + "\""));
            _comJobs.Add(job);

            // Every job in the list at this point is a set job, and each gets the protocol timeout
            // and "<<EOT" as its reply end. The reset job is added after the loop, so it gets
            // neither.
            foreach (MultiEotResponseComJob mjob in _comJobs)
            {
                mjob.ResponseToutms = ResponseToutms;
                mjob.ResponseMultiEot.Add(Encoding.GetEncoding(_codePage).GetBytes(WRITE_EOT));
            }

            // The raw bytes of "reset" go out last with no reply awaited; ValidateWriteResponse
            // skips this job.
            NoResponseComJob lastJob = new NoResponseComJob(Encoding.GetEncoding(_codePage).GetBytes("reset"));
            _comJobs.Add(lastJob);

            return _comJobs;
        }

        /// <summary>
        /// EncodeSetCmd
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private byte[] EncodeSetCmd(string prefix, string property, string value)
        {
            string cmd;
            if (prefix != null)
            {
                cmd = string.Format("set {0}.{1} {2}\r\n", prefix, property, value);
            }
            else
            {
                cmd = string.Format("set {0} {1}\r\n", property, value);
            }

            return Encoding.GetEncoding(_codePage).GetBytes(cmd);
        }

        #region Write Response Validation

        /// <summary>
        /// ValidateWriteResponse
        /// </summary>
        /// <returns></returns>
        private TransferResult ValidateWriteResponse()
        {
            TransferResult transferResult = TransferResult.Success;

            // Every set job is checked, so all ERROR replies are listed, not only the first; one
            // is enough for TxAckErr.
            foreach (var job in _comJobs)
            {
                if (job is NoResponseComJob)
                {
                    continue; // This is the last job
                }

                var decodedJob = ComJobDecoder.DecodeComJob(job as MultiEotResponseComJob, WRITE_EOT, _codePage);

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
        #endregion

        #region Response Parser

        private string ParseResponseError(string response)
        {
            string err = null;
            // Only a reply that starts with "ERROR:" counts; the marker anywhere else is ignored.
            // "ERROR:bad value" yields "bad value".
            if (response.IndexOf("ERROR:") != 0)
            {
                return err;
            }
            err = response.Substring("ERROR:".Length);
            return err;
        }

        #endregion
    }
}
