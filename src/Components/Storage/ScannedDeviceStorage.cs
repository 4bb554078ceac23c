/*
 * Persists one DeviceData object as ScannedDevice.dat in the application data folder through a
 * BinaryAppDataStorage. Its success flag and error message are passed straight through.
 */
using System;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.Components.Storage
{
    internal class ScannedDeviceStorage
    {
        private const string FILE_NAME = "ScannedDevice";
        private const string FILE_EXT = "dat";

        private BinaryAppDataStorage<DeviceData> _storageNetDev;

        public ScannedDeviceStorage()
        {
            _storageNetDev = new BinaryAppDataStorage<DeviceData>(FILE_NAME, FILE_EXT);
        }

        public bool Store(DeviceData deviceData)
        {
            if(deviceData == null)
            {
                throw new ArgumentNullException("deviceData");
            }

            return _storageNetDev.Store(deviceData);
        }

        /// <summary>
        /// Returns false, with deviceData left at its default, when nothing has been stored yet or
        /// the file cannot be read.
        /// </summary>
        public bool Load(out DeviceData deviceData)
        {
            return _storageNetDev.Load(out deviceData);
        }

        public string ErrorMessage
        {
            get { return _storageNetDev.ErrorMessage; }
        }
    }
}
