/*
 * Holds the user's text and its display options and is serialized with XmlSerializer under the
 * root element TextLineOneText. The constructor sets the defaults: left alignment, no flashing or
 * scrolling, scroll speed 10 and flash speed 1.
 */
using System;
using System.Xml.Serialization;

namespace TLOEditor.Components.Storage
{
    [Serializable]
    [XmlRoot("TextLineOneText")]
    public class TextInfo
    {
        [XmlElement("FlashSpeed")]
        private int _flashSpeed;

        public TextInfo()
        {
            this.Text = "";
            this.Flashing = false;
            this.Scrolling = false;
            this.Alignment = HAlignment.Left;
            this.ScrollSpeed = 10;
            this.FlashSpeed = 1;
        }

        [XmlElement("Content")]
        public string Text
        {
            get;
            set;
        }

        [XmlElement("Flashing")]
        public bool Flashing
        {
            get;
            set;
        }

        public int FlashSpeed
        {
            get { return _flashSpeed; }
            set { _flashSpeed = value; }
        }

        [XmlElement("Scrolling")]
        public bool Scrolling
        {
            get;
            set;
        }

        [XmlElement("ScrollSpeed")]
        public int ScrollSpeed
        {
            get;
            set;
        }

        [XmlElement("Alignment")]
        public HAlignment Alignment
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer writes these values by name; TextConverter maps them to the codes "l", "c"
        /// and "r".
        /// </summary>
        public enum HAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2
        }
    }
}
