/*
 * Checks how display text files and log files are stored. A TextInfo is written and read back
 * through TextInfoStorage, and malformed or absent files must fail with an error. DataExporter's
 * log writers must produce exact text output and create missing folders. Each test instance works
 * in its own temporary folder, created in the constructor and deleted with its contents in
 * Dispose, so tests never share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TLOEditor.Communication;
using TLOEditor.Components.Storage;
using Xunit;

namespace TLOEditor.Tests
{
    /// <summary>
    /// Text files (job 3) and logs (job 13).
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without hyphens, so each instance gets a
        /// distinct folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tlo-tests-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the nested folders built by
            // Logs_CreateTheMissingFolder, which a non-recursive delete would refuse.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TextFile_StoreAndLoadKeepTheText()
        {
            string path = Path.Combine(_folder, "line." + TLOEditor.Components.Helper.MyFiles.TextFileExtension);
            TextInfo text = new TextInfo() { Text = "Next train 12:05", Flashing = true, FlashSpeed = 2, Scrolling = true, ScrollSpeed = 3, Alignment = TextInfo.HAlignment.Right };
            TextInfoStorage storage = new TextInfoStorage();

            Assert.True(storage.Store(path, text), storage.Error);
            TextInfo loaded;
            Assert.True(storage.Load(path, out loaded), storage.Error);

            // Checks the on-disk format as well as the round trip, by looking for the root element
            // tag in the raw file.
            Assert.Contains("<TextLineOneText", File.ReadAllText(path));
            Assert.Equal("Next train 12:05", loaded.Text);
            Assert.True(loaded.Flashing);
            Assert.Equal(2, loaded.FlashSpeed);
            Assert.True(loaded.Scrolling);
            Assert.Equal(3, loaded.ScrollSpeed);
            Assert.Equal(TextInfo.HAlignment.Right, loaded.Alignment);
        }

        [Fact]
        public void TextFile_MalformedOrMissingFileFailsWithError()
        {
            string path = Path.Combine(_folder, "broken.stlotxt");
            // Unclosed elements make the XML unparseable, so Load must return false, set the out
            // value to null and leave a non-empty Error.
            File.WriteAllText(path, "<TextLineOneText><Content>half");
            TextInfoStorage storage = new TextInfoStorage();
            TextInfo loaded;

            Assert.False(storage.Load(path, out loaded));
            Assert.Null(loaded);
            Assert.NotEqual("", storage.Error);

            // A fresh instance makes sure the checked Error comes from the missing file and not
            // from the earlier failed load.
            TextInfoStorage missing = new TextInfoStorage();
            Assert.False(missing.Load(Path.Combine(_folder, "none.stlotxt"), out loaded));
            Assert.NotEqual("", missing.Error);
        }

        [Fact]
        public void Logs_WriteParametersErrorsAndScanLines()
        {
            string propLog = Path.Combine(_folder, "TloProperties.log");
            string errLog = Path.Combine(_folder, "TloErr.log");
            string scanLog = Path.Combine(_folder, "NetworkScan.log");

            Assert.True(DataExporter.StoreTLOParams(propLog, new List<NameValuePair>()
            {
                new NameValuePair() { Name = "Root.Version", Value = "\"V1.02\"" },
                new NameValuePair() { Name = "Root.Info", Value = "Gleis \u00e4" },
            }));
            Assert.True(DataExporter.StoreComJobError(errLog, new List<ComJobCmdError>() { new ComJobCmdError("Root;", "Timeout") }));
            Assert.True(DataExporter.StoreStringList(scanLog, new List<string>() { "Start scanning", "Response from 192.0.2.2:20000" }));

            // Each pair becomes a "Name:" line and a "Value:" line. The test expects the ä to read
            // back as "?", so the writer uses an encoding that cannot hold that character.
            Assert.Equal(new[] { "Name: Root.Version", "Value: \"V1.02\"", "Name: Root.Info", "Value: Gleis ?" }, File.ReadAllLines(propLog));
            // Each error is written as its command line, its message line and a blank separator
            // line, all ending in CRLF.
            Assert.Equal("Root;\r\nTimeout\r\n\r\n", File.ReadAllText(errLog));
            Assert.Equal("Start scanning\r\nResponse from 192.0.2.2:20000\r\n", File.ReadAllText(scanLog));
        }

        [Fact]
        public void Logs_CreateTheMissingFolder()
        {
            // Neither subfolder exists yet, so the writer has to create the whole path.
            string log = Path.Combine(_folder, "TLOEditor", "1.0.0.0", "SerialScan.log");

            Assert.True(DataExporter.StoreStringList(log, new List<string>() { "Open Port: COM1 115200" }));
            Assert.Equal("Open Port: COM1 115200\r\n", File.ReadAllText(log));
        }

        [Fact]
        public void Logs_LieInThePerUserApplicationDataFolder()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Only the prefix and the file name are checked, so any folders in between may change.
            Assert.StartsWith(appData, DataExporter.TLO_PROP_LOG_PATH);
            Assert.EndsWith("TloProperties.log", DataExporter.TLO_PROP_LOG_PATH);
            Assert.StartsWith(appData, DataExporter.ETH_SCANNER_LOG_PATH);
            Assert.StartsWith(appData, DataExporter.TLO_ERR_LOG_PATH);
        }
    }
}
