/*
 * Provides fixed log file paths and three writers that turn lists into text files. Each writer
 * throws ArgumentNullException for a null list or path and overwrites any existing file. A write
 * that cannot complete returns false instead of throwing. StoreStringList writes one line per
 * entry, StoreTLOParams writes a Name and a Value line per pair in ASCII, and StoreComJobError
 * writes each command and its message followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TLOEditor.Components.Helper;
using TLOEditor.Communication;

namespace TLOEditor.Components.Storage
{
    /// <summary>
    /// Writes scan and error logs as text files in the application data folder, which is created
    /// on the first write.
    /// </summary>
    public static class DataExporter
    {
        /// <summary>
        /// Computed once when the class is first used; if ApplicationDataPath throws, the type
        /// initializer fails and every later use of DataExporter throws
        /// TypeInitializationException.
        /// </summary>
        public static readonly string SER_SCANNER_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "SerialScan.log");
        public static readonly string ETH_SCANNER_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "NetworkScan.log");
        public static readonly string TLO_PROP_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "TloProperties.log");
        public static readonly string APP_TLO_PROP_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "AppTloProperties.log");
        public static readonly string NET_CONFIG_ERR_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "NetworkConfigErr.log");
        public static readonly string TLO_ERR_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "TloErr.log");
        public static readonly string TLO_PARAM_ERR_LOG_PATH =
            Path.Combine(MyAssemblyInfo.ApplicationDataPath(), "TloParamErr.log");

        public static bool StoreStringList(string filePath, List<string> list)
        {
            if(list == null)
            {
                throw new ArgumentNullException("list");
            }
            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            StringBuilder builder = new StringBuilder();
            // Every entry, the last included, ends with CRLF; an empty list writes an empty file.
            foreach(string line in list)
            {
                builder.Append(line);
                builder.Append("\r\n");
            }

            try
            {
                // GetDirectoryName yields just the folder part; CreateDirectory does nothing when
                // it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, builder.ToString());
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        public static bool StoreTLOParams(string filePath, List<NameValuePair> paramList)
        {
            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if(paramList == null)
            {
                throw new ArgumentNullException("paramList");
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // FileShare.None keeps other handles from opening the file while it is being
                // written.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // ASCII encoding writes any non-ASCII character in a name or value as '?'.
                    using (StreamWriter writer = new StreamWriter(fileStream, Encoding.ASCII))
                    {
                        foreach(NameValuePair param in paramList)
                        {
                            writer.WriteLine("Name: " + param.Name);
                            writer.WriteLine("Value: " + param.Value);
                        }
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        public static bool StoreComJobError(string filePath, List<ComJobCmdError> errList)
        {
            if(errList == null)
            {
                throw new ArgumentNullException("errList");
            }
            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // One error gives "cmd\r\nmsg\r\n\r\n"; the blank line separates consecutive entries.
            StringBuilder builder = new StringBuilder();
            foreach(ComJobCmdError err in errList)
            {
                builder.Append(err.Cmd);
                builder.Append("\r\n");
                builder.Append(err.ErrMsg);
                builder.Append("\r\n");
                builder.Append("\r\n");
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, builder.ToString());
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
    }
}
