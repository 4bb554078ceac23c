/*
 * Reads and writes values in a TLORoot tree addressed by dotted names that start with "Root", such
 * as "Root.Colors.Fg". Each public call first stores the given root in _tloRoot, then walks the
 * name segment by segment with reflection. Properties are matched by their TLOPropertyAttribute
 * name, and on the read side collection elements are matched by their Name property. Text
 * conversion is handed to TLODataSerializer: writing feeds the pair's value text to Deserialize
 * with the owner of the last segment as parent, and reading serializes the found value and keeps
 * the text after its first '='.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Text;
using TLOEditor.Communication;

namespace TLOEditor.Components.TLOData
{
    class TLODataConverter
    {
        /// <summary>
        /// Root being worked on; replaced at the start of every public call and, for a bare "Root"
        /// name, by the deserialized result, which ToTLORoot returns.
        /// </summary>
        TLORoot _tloRoot;
        /// <summary>
        /// One serializer reused for every conversion; its Encoding is used both to write value
        /// text into streams and to read serialized text back.
        /// </summary>
        TLODataSerializer _serializer = new TLODataSerializer();

        public TLODataConverter()
        {
        }

        /// <summary>
        /// Applies the pairs one at a time in list order; an exception from any pair ends the loop,
        /// so pairs after it are not applied.
        /// </summary>
        public TLORoot ToTLORoot(TLORoot tloRoot, List<NameValuePair> nameValuePairs)
        {
            // The Namespace must start with "Root"
            _tloRoot = tloRoot;

            foreach (NameValuePair pair in nameValuePairs)
            {
                SetTLORootValue(pair);
            }
            return _tloRoot;
        }

        /// <summary>
        /// Single-pair form of the same walk; the returned root differs from the argument only when
        /// the name is a bare "Root".
        /// </summary>
        public TLORoot ToTLORoot(TLORoot tloRoot, NameValuePair nameValuePair)
        {
            // The Namespace must start with "Root"
            _tloRoot = tloRoot;
            SetTLORootValue(nameValuePair);
            return _tloRoot;
        }

        /// <summary>
        /// Resolves the dotted name to the object that owns its last segment and writes the value
        /// into it; a bare "Root" replaces the whole root instead.
        /// </summary>
        private void SetTLORootValue(NameValuePair nameValuePair)
        {
            string[] tloNameParts = nameValuePair.Name.Split('.');

            if (tloNameParts.Length == 0)
            {
               throw new InvalidOperationException("Invalid Property Name " + nameValuePair.Name);
            }

            // Only the first segment is trimmed, and Trim strips question marks from both of its
            // ends, so "?Root.Colors.Fg" passes the check below.
            tloNameParts[0] = tloNameParts[0].Trim(new char[] { '?' }); // Remove question mark for parameter request

            // The comparison is case-sensitive, so "root.Colors.Fg" is rejected.
            if (tloNameParts[0] != "Root")
            {
               throw new InvalidOperationException("Namespace must start with root " + nameValuePair.Name);
            }

            // A single Root Property will be set
            if (tloNameParts.Length == 1)
            {
                // With no further segments the whole value text is deserialized without a parent,
                // and its result, cast to TLORoot, becomes the new root.
                _tloRoot = (TLORoot)SetValue(null, nameValuePair);
                return;
            }

            object dataObj = _tloRoot;
            object propObj = null;

            // For "Root.Colors.Fg", where the root has a property tagged Colors: i=1 finds Colors
            // on the root and keeps its value in propObj; i=2 moves dataObj to that object and
            // finds Fg; the loop ends with dataObj still on the Colors object, which becomes the
            // parent passed to SetValue.
            for (int i = 1; i < tloNameParts.Length; i++)
            {
                // A null property value is not promoted, so dataObj stays on the previous object
                // and the next segment is looked up there.
                if (propObj != null)
                    dataObj = propObj;

                if (GetPropertyInfo(dataObj, tloNameParts[i], out propObj) == null)
                {
                    // Builds the failing prefix for the message: segments Root, Colors, Xy with
                    // i=2 give "Missing Property Root.Colors.Xy".
                    string partialTLOName = "";

                    for (int iIndex = 0; iIndex <= i; iIndex++)
                    {
                        if (partialTLOName.Length != 0)
                            partialTLOName += ".";

                        partialTLOName += tloNameParts[iIndex];
                    }
                    throw new InvalidOperationException("Missing Property " + partialTLOName);
                }
            }

            // The last segment's own value is not used here; the serializer gets the owning object
            // and the raw value text.
            SetValue(dataObj, nameValuePair);
        }

        /// <summary>
        /// Hands one value text to TLODataSerializer.Deserialize with an empty namespace and the
        /// given parent, returning whatever object it produces.
        /// </summary>
        private object SetValue(object parentObj, NameValuePair nameValuePair)
        {
            MemoryStream memStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(memStream, _serializer.Encoding);
            writer.Write(nameValuePair.Value);
            // Flush pushes the writer's buffered bytes into the stream and Seek rewinds it;
            // without either, Deserialize would start at the end and read nothing.
            writer.Flush();
            memStream.Seek(0, SeekOrigin.Begin);
            return _serializer.Deserialize(memStream, "", parentObj);
        }

        /// <summary>
        /// Finds the first public property carrying TLOPropertyAttribute whose TLOName equals
        /// propName ignoring case, or, when TLOName is empty, whose CLR name equals propName
        /// exactly; properties without the attribute never match. Returns null on no match and
        /// gives the matched property's current value in propObj.
        /// </summary>
        private PropertyInfo GetPropertyInfo(object dataObj, string propName, out object propObj)
        {
            PropertyInfo propInfo = null;
            foreach (PropertyInfo prop in dataObj.GetType().GetProperties())
            {
                TLOPropertyAttribute attrib = (TLOPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(TLOPropertyAttribute));
                if (attrib != null)
                {
                    if (attrib.TLOName != "")
                    {
                        if (attrib.TLOName.ToLower() != propName.ToLower())
                            continue;

                        propInfo = prop;
                        break;
                    }
                    else if (prop.Name == propName)
                    {
                        propInfo = prop;
                        break;
                    }
                }
            }

            propObj = null;
            if (propInfo != null)
                propObj = propInfo.GetValue(dataObj);

            return propInfo;
        }

        private bool IsPropTypeNative(PropertyInfo propInfo)
        {
            // True only for int, bool and string properties.
            return propInfo.PropertyType == typeof(int) || propInfo.PropertyType == typeof(bool) || propInfo.PropertyType == typeof(string);
        }

        /// <summary>
        /// Returns one pair per requested name, in request order; the first name that cannot be
        /// resolved throws, and no list is returned.
        /// </summary>
        public List<NameValuePair> FromTLORoot(TLORoot tloRoot, List<string> tloPropNames)
        {
            // The Namespace must start with "Root"

            _tloRoot = tloRoot;
            List<NameValuePair> nameValuePairs = new List<NameValuePair>();
            foreach (string name in tloPropNames)
            {
                nameValuePairs.Add(GetTLORootValue(name));
            }
            return nameValuePairs;
        }

        /// <summary>
        /// Read-side counterpart of SetTLORootValue: it walks the same dotted path but does not
        /// strip question marks, and it can also step into collections by element name.
        /// </summary>
        private NameValuePair GetTLORootValue(string tloPropName)
        {
            string[] tloNameParts = tloPropName.Split('.');

            if (tloNameParts.Length == 0)
            {
                 throw new InvalidOperationException("Invalid Property Name " + tloPropName);
            }

            if (tloNameParts[0] != "Root")
            {
                throw new InvalidOperationException("Namespace must start with root " + tloPropName);
            }

            // A bare "Root" serializes the whole root.
            if (tloNameParts.Length == 1)
            {
                return GetValue(_tloRoot, tloPropName);
            }

            object dataObj = _tloRoot;
            PropertyInfo propInfo = null;
            object propObj = null;

            for (int i = 1; i < tloNameParts.Length; i++)
            {
                if (propObj != null)
                    dataObj = propObj;

                // The type test relies on covariance: a List of a class type counts as
                // IEnumerable<object>, while lists of value types and strings do not and go
                // through property lookup.
                if (dataObj is IEnumerable<object>)
                {
                    // Inside a collection the segment names an element by its Name property, not a
                    // property of the collection.
                    propObj = GetNameableObject(dataObj as IEnumerable<object>, tloNameParts[i]);
                    if (propObj == null)
                    {
                        string partialTLOName = "";

                        for (int iIndex = 0; iIndex <= i; iIndex++)
                        {
                            if (partialTLOName.Length != 0)
                                partialTLOName += ".";

                            partialTLOName += tloNameParts[iIndex];
                        }
                        throw new InvalidOperationException("Missing Property " + partialTLOName);
                    }
                }
                else
                {
                    propInfo = GetPropertyInfo(dataObj, tloNameParts[i], out propObj);
                    if (propInfo == null)
                    {
                        string partialTLOName = "";

                        for (int iIndex = 0; iIndex <= i; iIndex++)
                        {
                            if (partialTLOName.Length != 0)
                                partialTLOName += ".";

                            partialTLOName += tloNameParts[iIndex];
                        }
                        throw new InvalidOperationException("Missing Property " + partialTLOName);
                    }
                }

            }

            // First serializes the reached value on its own; if that gives no text (null), it
            // falls back to serializing the last property as a scalar of its parent, using
            // propInfo from the last property lookup.
            NameValuePair nameValuePair = GetValue(propObj, tloPropName);
          
            if (nameValuePair == null)
                nameValuePair = GetValue(dataObj, propInfo, tloPropName);
      
           return nameValuePair;
        }

        /// <summary>
        /// The serialized text is expected as key=value, and everything after the first '=' becomes
        /// the value: "Fg=5" gives "5", and a text ending in '=' gives two quote characters. Empty
        /// text returns null, which the caller takes as the signal to try the scalar form; text
        /// without '=' throws.
        /// </summary>
        private NameValuePair GetValue(object propObj, string name)
        {
            // Get Value of Name returned by TLO object proerty is given directly by propObj

            MemoryStream memStream = new MemoryStream();
            _serializer.Serialize(memStream, propObj);
            string val = new StreamReader(memStream, _serializer.Encoding).ReadToEnd();

            if (val != "")
            {
                int idxEq = val.IndexOf('=');
                if (idxEq < 0)
                {
                    throw new InvalidOperationException("Invalid TLO Command \r\n" + val + "\r\nFor Property Name \r\n" + name);
                }
                return new NameValuePair() { Name = name, Value = idxEq + 1 < val.Length ? val.Substring(idxEq + 1) : "\"\"" };
            }
            return null;
        }

        /// <summary>
        /// Same key=value handling as the other GetValue, but the text comes from SerializeScalar
        /// for one property of parentObj.
        /// </summary>
        private NameValuePair GetValue(object parentObj, PropertyInfo propInfo, string name)
        {
            // Get Value of Name returned by TLO object property is given by propInfo from parent object parentObj only

            MemoryStream memStream = new MemoryStream();
            _serializer.SerializeScalar(memStream, parentObj, propInfo);
            string val = new StreamReader(memStream, _serializer.Encoding).ReadToEnd();

            if (val != "")
            {
                int idxEq = val.IndexOf('=');
                if (idxEq < 0)
                {
                    throw new InvalidOperationException("Invalid TLO Command \r\n" + val + "\r\nFor Property Name \r\n" + name);
                }
                return new NameValuePair() { Name = name, Value = idxEq + 1 < val.Length ? val.Substring(idxEq + 1) : "\"\"" };

            }
            return null;
        }

        /// <summary>
        /// Scans the elements in order and returns the first whose class carries
        /// TLOPropertyAttribute with NameableClass set and whose Name equals name case-sensitively;
        /// other elements are skipped, and null means no match.
        /// </summary>
        private object GetNameableObject(IEnumerable<object> objEnumerable, string name)
        {
            object retObj = null;
            foreach (object obj in objEnumerable)
            {
                TLOPropertyAttribute attrib = (TLOPropertyAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(TLOPropertyAttribute));
                if (attrib != null && attrib.NameableClass)
                {
                    PropertyInfo[] propInfos = obj.GetType().GetProperties();
                    PropertyInfo nameProp = null;
                    foreach (PropertyInfo propInfo in propInfos)
                    {
                        if (propInfo.Name == "Name")
                        {
                            nameProp = propInfo;
                            break;
                        }
                    }
                    // A nameable class without a public Name property, or with a non-string one,
                    // throws as soon as such an element is reached, before any later element is
                    // checked.
                    if (nameProp == null)
                        throw new InvalidOperationException("Missing Property Name for Nameable Type " + obj.GetType().FullName);

                    if (nameProp.PropertyType != typeof(string))
                        throw new InvalidOperationException("Invalid Propertytype for Property Name of Nameable Type " + obj.GetType().FullName);

                    if ((string)nameProp.GetValue(obj) == name)
                    {
                        retObj = obj;
                        break;
                    }
                }
            }

            return retObj;
        }
   }
}
