/*
 * Persists one ComData object as ComSettings.dat in the application data folder. File handling and
 * error messages are passed through to a BinaryAppDataStorage.
 */
using System;
using TLOEditor.Dialogs.ViewModel;

namespace TLOEditor.Components.Storage
{
    internal class ComDataStorage
    {
        private const string FILE_NAME = "ComSettings";
        private const string FILE_EXT = "dat";

        private BinaryAppDataStorage<ComData> _storage;
                
        public ComDataStorage()
        {
            _storage = new BinaryAppDataStorage<ComData>(FILE_NAME, FILE_EXT);
        }

        public bool Store(ComData comData)
        {
            // Checking here makes the exception name comData rather than the inner storageObject
            // parameter.
            if(comData == null)
            {
                throw new ArgumentNullException("comData");
            }

            return _storage.Store(comData);
        }

        public bool Load(out ComData comData)
        {
            return _storage.Load(out comData);
        }

        public string ErrorMessage
        {
            get { return _storage.ErrorMessage; }
        }
    }
}
