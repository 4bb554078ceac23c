using System;

namespace TLOEditor.Components.TLOParameter
{
    /// <summary>
    /// Marks parameter classes and their properties for TLOParameterSerializer. TLOName is the
    /// segment used in the dotted parameter names; an empty TLOName falls back to the C# property
    /// name. HexVal writes int values in the format 0x..
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    class TLOParameterAttribute : Attribute
    {
        /// <summary>
        /// Name of the parameter segment.
        /// </summary>
        public string TLOName { get; private set; }

        /// <summary>
        /// Int parameter in the format 0x..
        /// </summary>
        public bool HexVal { get; private set; }

        /// <summary>
        /// Parameter named after the member.
        /// </summary>
        public TLOParameterAttribute()
            : this("")
        {
        }

        /// <summary>
        /// Parameter or parameter class with the given name.
        /// </summary>
        public TLOParameterAttribute(string tloName)
            : this(tloName, false, false)
        {
        }

        /// <summary>
        /// Parameter with the given name. The string flag marks quoted string parameters, as with
        /// TLOPropertyAttribute; the serializer passes string values on as they are.
        /// </summary>
        public TLOParameterAttribute(string tloName, bool tloStringVal, bool hexVal)
        {
            if (tloName == null)
            {
                throw new ArgumentNullException("tloName");
            }

            TLOName = tloName;
            HexVal = hexVal;
        }
    }
}
