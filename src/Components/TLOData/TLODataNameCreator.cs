/*
 * Translates a dotted path of CLR property names into the dotted path of TLO names that
 * TLODataConverter resolves. Each segment is looked up on the current type, and its attribute
 * name, or its CLR name if that is empty, is appended to a shared StringBuilder. The matched
 * property's type becomes the type for the next segment.
 */
using System;
using System.Reflection;
using System.Text;

namespace TLOEditor.Components.TLOData
{
    class TLODataNameCreator
    {
        /// <summary>
        /// Reused builder, cleared at the start of each CreateTLOName(string, Type) and copied out
        /// with ToString before returning.
        /// </summary>
        StringBuilder _sbTLOName = new StringBuilder();

        public TLODataNameCreator()
        {
        }

        public string CreateTLOName(string rootName)
        {
            // Prefixes "Root." and starts the walk at TLORoot.
            return "Root." + CreateTLOName(rootName, typeof(TLORoot));
        }

        public string CreateTLOName(string name, Type objType)
        {
            string[] objNames = name.Split('.');

            _sbTLOName.Clear();
            foreach (string objName in objNames)
            {
                // Each step returns the matched property so that its type drives the next lookup;
                // an unknown segment throws, naming the segment and the type.
                objType = AddPropertyTLOName(objType, objName).PropertyType;
            }
            return _sbTLOName.ToString();
        }

        private PropertyInfo AddPropertyTLOName(Type type, string propName)
        {
            PropertyInfo propInfo = GetPropertyInfo(type, propName);
            if (propInfo == null)
                throw new InvalidOperationException("Missing Property " + propName + " for type " + type.FullName);

            string propTLOName = GetPropertyTLOName(propInfo);

            if (_sbTLOName.Length != 0)
                _sbTLOName.Append(".");

            _sbTLOName.Append(propTLOName);
            return propInfo;
        }

        /// <summary>
        /// Unlike the converter's lookup, this matches the CLR property name exactly and ignores
        /// TLOName, but it still requires TLOPropertyAttribute.
        /// </summary>
        private PropertyInfo GetPropertyInfo(Type type, string propName)
        {
            PropertyInfo propInfo = null;
            foreach (PropertyInfo prop in type.GetProperties())
            {
                TLOPropertyAttribute attrib = (TLOPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(TLOPropertyAttribute));
                if (attrib != null)
                {
                    if (prop.Name == propName)
                    {
                        propInfo = prop;
                        break;
                    }
                }
            }
            return propInfo;
        }

        private string GetPropertyTLOName(PropertyInfo propInfo)
        {
            string retString;

            TLOPropertyAttribute attrib = (TLOPropertyAttribute)Attribute.GetCustomAttribute(propInfo, typeof(TLOPropertyAttribute));
            if (attrib == null)
                throw new InvalidOperationException("Missing TLOPropertyAttribute for Property " + propInfo.Name);

            // An empty TLOName falls back to the CLR name; TLOColors.Fg is tagged "Fg" and so maps
            // to "Fg".
            if (attrib.TLOName != "")
                retString = attrib.TLOName;
            else
                retString = propInfo.Name;

            return retString;
        }

    }
}
