/*
 * Turns a UDP reply to a config command into a TLOConfigResponseEventArgs. Parse decodes the bytes
 * to text, cuts the text at the "<<EOT" marker, splits it into key/value pairs and checks the keys
 * cmd, mac and success in that order. The filled object is exposed through Response, and a
 * readable report through Error. RemoteIpAddr has to be set before Parse, because Parse copies it
 * into the new result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace TLOEditor.Communication
{
    /// <summary>
    /// Handles TLO Get-Config Response
    /// </summary>
    class TLOConfigResponseParser : Scanner.IUdpResponseParser
    {
        /// <summary>
        /// Replaced by a fresh object on every Parse, so Response always refers to the result of
        /// the latest call; a reference taken earlier keeps its old values.
        /// </summary>
        private TLOConfigResponseEventArgs _configResponse;

        /// <summary>
        /// Ctor
        /// </summary>
        public TLOConfigResponseParser()
        {
            _configResponse = new TLOConfigResponseEventArgs();
        }

        /// <summary>
        /// ResponseEventArgs
        /// </summary>
        public Scanner.UdpResponseEventArgs Response
        {
            get
            {
                return _configResponse;
            }
        }

        /// <summary>
        /// RemoteIpAddr
        /// </summary>
        public string RemoteIpAddr
        {
            get; set;
        }

        /// <summary>
        /// Error
        /// </summary>
        public string Error
        {
            get;
            private set;
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool Parse(byte[] response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            _configResponse = new TLOConfigResponseEventArgs();

            Error = "";
            string s = Scanner.ResponseParserTools.ResponseToString(response);

            // Remove the EOT sequence from the response
            int idxEOT = s.IndexOf("<<EOT");
            if (idxEOT >= 0)
            {
                // Only the text before the first "<<EOT" is kept; a reply without the marker is
                // parsed whole.
                s = s.Substring(0, idxEOT);
            }

            // The report starts with a heading and the cut reply text, and failure reasons are
            // appended below it. It only reaches Error when Parse fails.
            StringBuilder error = new StringBuilder();
            error.AppendLine("Error Parsing ScanResponse");
            error.AppendLine(s);

            _configResponse.RemoteIpAddr = RemoteIpAddr;

            // Extract key value pairs into a dictionary
            var dictValues = Scanner.ResponseParserTools.GetResponseValues(s, "=", ",");
            if (dictValues == null)
            {
                error.AppendLine("Cant detect key value pairs");
                Error = error.ToString();
                return false;
            }

            // key is updated before each lookup so that the KeyNotFoundException handler can name
            // the key that was missing.
            string key = "";
            bool validResponse = true;
            // Config Response
            try
            {
                key = "cmd";
                string value = dictValues[key];
                // Any other cmd value ends parsing at once; mac and success are not read.
                if (value != "config")
                {
                    error.AppendLine("Invalid response type " + value);
                    error.AppendLine("Expected response cmd: config");
                    Error = error.ToString();
                    return false;
                }
                _configResponse.Command = value;

                key = "mac";
                value = dictValues[key];
                // A value ParseMacAddr rejects is reported but still stored, and parsing goes on,
                // so one Error can list several bad values.
                if (!Scanner.ResponseParserTools.ParseMacAddr(value))
                {
                    validResponse = false;
                    error.AppendLine(value + " Invalid value for key " + key);
                }
                _configResponse.Mac = value;

                key = "success";
                value = dictValues[key];
                bool success;
                // Success is only assigned when the text parses as a boolean ("true" or "false" in
                // any letter case); otherwise it keeps its initial value.
                if (!bool.TryParse(value, out success))
                {
                    validResponse = false;
                    error.AppendLine(value + " Invalid value for key " + key);
                }
                else
                {
                    _configResponse.Success = success;
                }
            }
            catch (KeyNotFoundException)
            {
                error.Append("Missing key: ");
                error.AppendLine(key);
                Error = error.ToString();
                return false;
            }

            if (!validResponse)
            {
                Error = error.ToString();
            }

            return validResponse;
        }
    }
}
