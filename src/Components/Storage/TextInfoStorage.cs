/*
 * Saves and loads a TextInfo as an XML file at a path the caller passes on each call. Both methods
 * return false on any exception and store its message in Error. Error is set only on failure, so
 * it keeps its last message after a later success.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TLOEditor.Components.Storage
{
    internal class TextInfoStorage
    {
        public string Error
        {
            get;
            set;
        }

        public TextInfoStorage()
        {
            this.Error = "";
        }

        public bool Store(string filePath, TextInfo textInfo)
        {
            if(textInfo == null)
            {
                throw new ArgumentNullException("textInfo");
            }

            try
            {
                // The folder must already exist, and FileMode.Create overwrites an existing file.
                // A null filePath throws inside the try and so ends as a false return.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TextInfo));
                    serializer.Serialize(fileStream, textInfo);
                }
            }
            catch(Exception ex)
            {
                this.Error = ex.Message;
                return false;
            }

            return true;
        }

        public bool Load(string filePath, out TextInfo textInfo)
        {
            textInfo = null;

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(TextInfo));
                    // Invalid XML or a different root element throws InvalidOperationException,
                    // which the catch below turns into false.
                    textInfo = (TextInfo)deserializer.Deserialize(fileStream);
                }
            }
            catch(Exception ex)
            {
                this.Error = ex.Message;
                return false;
            }

            return true;
        }
    }
}
