/*
 * Saves and restores one object of type T in a single file with DataContractSerializer. The file
 * path is fixed at construction from a folder, name and extension. Store and Load turn any
 * exception raised while writing or reading into a false return with the exception's message in
 * ErrorMessage. Success resets ErrorMessage to empty.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace TLOEditor.Components.Storage
{
    internal class BinaryDataStorage<T>
    {
        public BinaryDataStorage(string path, string fileName, string fileExtension)
        {
            if(path == null)
            {
                throw new ArgumentNullException("path");
            }
            if(fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if(fileExtension == null)
            {
                throw new ArgumentNullException("fileExtension");
            }

            this.Path = path;
            this.FileName = fileName;
            this.FileExtension = fileExtension;
            // For example, path "C:\Data", name "ComSettings" and extension "dat" give
            // "C:\Data\ComSettings.dat"; an extension passed with a leading dot would end up
            // doubled.
            this.FilePath = System.IO.Path.Combine(this.Path, this.FileName + "." + this.FileExtension);
            this.ErrorMessage = "";
        }

        public string Path
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public string FileExtension
        {
            get;
            private set;
        }

        public string FilePath
        {
            get;
            private set;
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        public bool Store(T storageObject)
        {
            if(storageObject == null)
            {
                throw new ArgumentNullException("storageObject");
            }

            try
            {
                // Creates the folder on the first store; CreateDirectory also makes any missing
                // parent folders.
                if (!Directory.Exists(this.Path))
                {
                    Directory.CreateDirectory(this.Path);
                }

                // FileMode.Create overwrites an existing file from the start.
                using (FileStream fileStream = new FileStream(this.FilePath, FileMode.Create))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(fileStream, storageObject);
                }
            }
            catch(Exception ex)
            {
                this.ErrorMessage = ex.Message;
                return false;
            }

            this.ErrorMessage = "";
            return true;
        }

        public bool Load(out T storageObject)
        {
            // On any failure storageObject stays default(T), which is null for reference types.
            storageObject = default(T);
            
            try
            {
                // A missing file or folder throws here and ends as a false return with the message
                // in ErrorMessage.
                using (FileStream fileStream = new FileStream(this.FilePath, FileMode.Open))
                {
                    DataContractSerializer deserializer = new DataContractSerializer(typeof(T));
                    storageObject = (T)deserializer.ReadObject(fileStream);
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                return false;
            }

            this.ErrorMessage = "";
            return true;
        }
    }
}
