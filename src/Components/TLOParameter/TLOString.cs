/*
 * Parameter class tagged "String" that holds a text Value and a boolean PFlag, which the
 * constructor resets to empty and false.
 */
using System;
using System.Xml.Serialization;

namespace TLOEditor.Components.TLOParameter
{
    [TLOParameter("String")]
    class TLOString
    {
        [TLOParameter("Value", true, false)]
        public string Value { get; set; }

        [TLOParameter]
        public bool PFlag { get; set; }
        
        public TLOString()
        {
            Value = "";
            PFlag = false;
        }

    }
}
