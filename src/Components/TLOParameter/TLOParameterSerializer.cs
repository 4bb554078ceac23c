/*
 * Converts parameter objects to and from flat lists of name/value pairs whose names are dotted
 * paths such as "Sys.Timeouts.Ui". Classes and properties take part only when they carry
 * TLOParameterAttribute, and the constructor caches every such class in the TLOParameter namespace
 * so Deserialize can create an object from the first segment of a name. Serialize walks properties
 * recursively and writes int, bool and string values as text. Deserialize strips the namespace and
 * object name from each pair, and SetParameter descends through existing nested objects to the
 * property to set.
 */
using System;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TLOEditor.Communication;

namespace TLOEditor.Components.TLOParameter
{
    class TLOParameterSerializer
    {
        /// <summary>
        /// Tagged classes of the TLOParameter namespace, gathered once per serializer instance.
        /// </summary>
        List<Type> _parameterObjTypes;

        public TLOParameterSerializer()
        {
            _parameterObjTypes = GetParameterObjTypes();
        }

        /// <summary>
        /// Each tagged property is named by the prefix plus its CLR name, not its attribute name.
        /// Int, bool and string values become pairs, while other types are serialized recursively
        /// with the prefix as namespace, which appends the nested class's own TLO name. A TLOSystem
        /// with namespace "" gives "Sys.LoadDefaults", and its Timeouts property recurses with
        /// "Sys" to give "Sys.Timeouts.Ui".
        /// </summary>
        public List<NameValuePair> Serialize(object obj, string tloNameSpace)
        {
            List<NameValuePair> list = new List<NameValuePair>();
            TLOParameterAttribute attrib = (TLOParameterAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(TLOParameterAttribute));
            if (attrib == null)
                return list;

            StringBuilder sb = new StringBuilder();

            if (tloNameSpace != "")
            {
                sb.Append(tloNameSpace);
                sb.Append(".");
            }

            sb.Append(attrib.TLOName);

            foreach (PropertyInfo propertyInfo in obj.GetType().GetProperties())
            {
                StringBuilder sbName = new StringBuilder(sb.ToString());
                sbName.Append(".");
                sbName.Append(propertyInfo.Name);

                if (Attribute.GetCustomAttribute(propertyInfo, typeof(TLOParameterAttribute)) is TLOParameterAttribute)
                {
                    NameValuePair pair = SerializeValueProp(propertyInfo, obj, sbName.ToString());

                    if (pair != null)
                        list.Add(pair);
                    else
                        list.AddRange(Serialize(propertyInfo.GetValue(obj), sb.ToString()));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null for any type other than int, bool or string, which tells Serialize to
        /// recurse.
        /// </summary>
        private NameValuePair SerializeValueProp(PropertyInfo prop, object obj, string name)
        {
            NameValuePair pair = null;
            TLOParameterAttribute attrib = (TLOParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(TLOParameterAttribute));
            if (attrib == null)
            {
                string error = "Missing TLOParameterAttribute for Property " + prop.Name + " of Type " + obj.GetType().FullName;
                throw new InvalidOperationException(error);
            }

            object value = prop.GetValue(obj);

            if (prop.PropertyType == typeof(int))
            {
                pair = new NameValuePair() { Name = name };
                int val = (int)value;

                if (!attrib.HexVal)
                {
                    pair.Value = val.ToString();
                }
                else
                {
                    // X2 pads to at least two uppercase digits: 10 gives "0x0A", 4096 gives
                    // "0x1000", and -1 gives "0xFFFFFFFF", which the base-16 parse in
                    // SetPropertyValue reads back as -1.
                    string strVal = string.Format("0x{0:X2}", val);
                    pair.Value = strVal;
                }
            }
            else if (prop.PropertyType == typeof(bool))
            {
                pair = new NameValuePair() { Name = name };
                bool val = (bool)prop.GetValue(obj);
                // bool.ToString gives "True" or "False", which bool.TryParse accepts on the way
                // back.
                pair.Value = val.ToString();
            }
            else if (prop.PropertyType == typeof(string))
            {
                pair = new NameValuePair() { Name = name };
                string val = (string)value;
                pair.Value = val;
            }
            return pair;
        }


        /// <summary>
        /// With dataObj given, only pairs whose first segment after tloNameSpace equals that
        /// class's TLO name are applied. With dataObj null, the first pair under the namespace
        /// picks the type to create, and pairs for any other object name are ignored from then on.
        /// Returns null if dataObj was null and no pair matched.
        /// </summary>
        public object Deserialize(List<NameValuePair> paramList, string tloNameSpace, object dataObj)
        {
            string objName = null;

            if (dataObj != null)
            {
                objName = "";
                TLOParameterAttribute attrib = (TLOParameterAttribute)Attribute.GetCustomAttribute(dataObj.GetType(), typeof(TLOParameterAttribute));
                if(attrib != null)
                    objName = attrib.TLOName;
                else
                {
                    string error = "Missing TLOParameterAttribute for Type " + dataObj.GetType().FullName;
                    throw new InvalidOperationException(error);
                }

            }

            foreach (NameValuePair pair in paramList)
            {
                // An empty namespace matches every name, since IndexOf("") returns 0.
                string objNameFromTLONamespace = GetObjNameFromTLONamespace(pair.Name, tloNameSpace);

                if (objNameFromTLONamespace != null)
                {
                    // We are at the position of this object
                    if (dataObj == null)
                    {
                        // Create object from type
                        objName = objNameFromTLONamespace;
                        // Type lookup ignores case and throws when no tagged class has that TLO
                        // name.
                        dataObj = Activator.CreateInstance(GetParameterObjTypeFromName(objName));
                    }

                    // This comparison is case-sensitive, unlike the type lookup above.
                    if (objNameFromTLONamespace == objName)
                    {
                        // Set the new value; as in Serialize, an empty namespace adds no leading dot.
                        string strParamName = GetTLOParamSubName(pair.Name, (tloNameSpace != "" ? tloNameSpace + "." : "") + objName);
                        if (strParamName == "")
                            throw new InvalidOperationException("Can't set empty Parametername for Namespace\r\n" + tloNameSpace);
                        // For "Sys.Timeouts.Ui" with namespace "", the name passed on is
                        // "Timeouts.Ui".
                        SetParameter(strParamName, dataObj, pair.Value);
                    }
                }

            }
            return dataObj;
        }

        /// <summary>
        /// Resolves the first segment to a tagged property; with no further segments it sets that
        /// property from the text, and otherwise it recurses into the property's current value with
        /// the rest of the path. Nested objects are never created here, so they must already exist.
        /// For example, "Timeouts.Ui" on a TLOSystem picks Timeouts and then sets Ui on it.
        /// </summary>
        private void SetParameter(string paramName, object dataObject, string strValue)
        {
            string objName = GetObjNameFromTLONamespace(paramName, "");
            PropertyInfo propInfo = GetPropertyInfo(dataObject, objName);
            // An unknown property name is ignored without error.
            if (propInfo == null)
                return;

            object obj = propInfo.GetValue(dataObject);

            if (objName == paramName)
            {
                SetPropertyValue(propInfo, dataObject, strValue);
            }
            else
            {
                string strParamName = GetTLOParamSubName(paramName, objName);

                if (strParamName == "")
                    throw new InvalidOperationException("Can't set empty Parametername for Namespace\r\n" + objName);

                SetParameter(strParamName, obj, strValue);
            }
        }

        /// <summary>
        /// Returns the first segment after the prefix, or null when paramName does not start with
        /// it: ("Sys.Timeouts.Ui", "Sys") gives "Timeouts", and ("Ui", "") gives "Ui".
        /// </summary>
        private string GetObjNameFromTLONamespace(string paramName, string tloNameSpace)
        {
            if (paramName.IndexOf(tloNameSpace) != 0)
                return null;

            paramName = GetTLOParamSubName(paramName, tloNameSpace);

            int idx = paramName.IndexOf('.');
            // idx > 0 leaves a name that starts with a dot whole.
            if (idx > 0)
                paramName = paramName.Substring(0, idx);

            return paramName;
        }

        /// <summary>
        /// Strips the namespace and the dot after it: ("Sys.Timeouts.Ui", "Sys") gives
        /// "Timeouts.Ui", and an empty namespace returns the name unchanged. The prefix must end at
        /// a segment boundary, so ("System.X", "Sys") throws.
        /// </summary>
        private string GetTLOParamSubName(string paramName, string tloNameSpace)
        {
            if (paramName.IndexOf(tloNameSpace) != 0)
                return null;

            paramName = paramName.Substring(tloNameSpace.Length);

            if (tloNameSpace != "" && paramName.Length > 0 && paramName[0] != '.')
                throw new InvalidOperationException("Invalid Namespace Format: " + paramName + "\r\n" + tloNameSpace);

            // Remove '.'
            if (tloNameSpace != "")
                paramName = paramName.Substring(1, paramName.Length - 1); // Remove '.'

            return paramName;
        }

        /// <summary>
        /// Candidates are only classes in this exact namespace of the running assembly that carry
        /// TLOParameterAttribute.
        /// </summary>
        private List<Type> GetParameterObjTypes()
        {
            return Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.Namespace == "TLOEditor.Components.TLOParameter").Where(t => Attribute.GetCustomAttribute(t, typeof(TLOParameterAttribute)) is TLOParameterAttribute).ToList();
        }

        private Type GetParameterObjTypeFromName(string tloName)
        {
            // Compares TLO names ignoring case; if several classes share a name, the first in the
            // list wins.
            var list = _parameterObjTypes.Where(t => ((TLOParameterAttribute)Attribute.GetCustomAttribute(t, typeof(TLOParameterAttribute))).TLOName.ToLower() == tloName.ToLower()).ToList();
            if (list.Count == 0)
                throw new InvalidOperationException("Missing Type for Parametername: " + tloName);

            return list[0];
        }

        /// <summary>
        /// A non-empty TLOName matches ignoring case; otherwise the CLR name must match exactly.
        /// Untagged properties never match.
        /// </summary>
        private PropertyInfo GetPropertyInfo(object dataObj, string propName)
        {
            PropertyInfo propInfo = null;
            foreach (PropertyInfo prop in dataObj.GetType().GetProperties())
            {
                TLOParameterAttribute attrib = (TLOParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(TLOParameterAttribute));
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
            return propInfo;
        }

        private void SetPropertyValue(PropertyInfo propInfo, object obj, string value)
        {
            // Values are stored trimmed, so surrounding spaces in strings do not survive a round
            // trip. A null string, as Serialize gives it, stays null.
            if (value != null)
                value = value.Trim();

            if (propInfo.PropertyType == typeof(int))
            {
                // Base 16 is used only for "0x" or "0X" followed by hex digits: "0x1F" reads as
                // 31, while "1F" goes to base 10 and fails.
                int _base = IsHexVal(value)?16:10;

                try
                {
                    // A null value converts to 0. Text that is not a valid number in the chosen
                    // base, or that overflows int, is reported as the InvalidOperationException
                    // below.
                    int val = Convert.ToInt32(value, _base);
                    propInfo.SetValue(obj, val);
                }
                catch (Exception ex)
                {
                    string error = "Value type mismatch " + value;

                    error += "\r\nProperty " + propInfo.Name;
                    error += "\r\nType int expected";
                    error += "\r\n" + obj.GetType().FullName;
                    throw new InvalidOperationException(error);
                }
            }
            else if (propInfo.PropertyType == typeof(bool))
            {
                bool val;
                // TryParse ignores case, so "true" and "FALSE" both work; null or any other text
                // throws.
                if (bool.TryParse(value, out val))
                    propInfo.SetValue(obj, val);
                else
                {
                    string error = "Value type mismatch " + value;

                    error += "\r\nProperty " + propInfo.Name;
                    error += "\r\nType bool expected";
                    error += "\r\n" + obj.GetType().FullName;
                    throw new InvalidOperationException(error);
                }
            }
            else if (propInfo.PropertyType == typeof(string))
            {
                propInfo.SetValue(obj, value);
            }
            else
            {
                // Properties of any other type cannot be set from text.
                string error = "Value type mismatch " + value;

                error += "\r\nProperty " + propInfo.Name;
                error += "\r\nType not suppeorted";
                error += "\r\n" + obj.GetType().FullName;
                throw new InvalidOperationException(error);
            }
        }

        private bool IsHexVal(string val)
        {
            if (val == null)
                return false;

            // The anchors require the whole trimmed value to be a hex literal, and "0x" alone does
            // not match.
            return Regex.IsMatch(val, @"^0[xX][\da-fA-F]+$");
        }

    }
}
