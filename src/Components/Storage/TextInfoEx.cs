/*
 * Wraps a TextInfo with the file path it belongs to and a modified flag. The TextInfo setter
 * rejects null, so both constructors leave a non-null TextInfo in place.
 */
using System;

namespace TLOEditor.Components.Storage
{
    public class TextInfoEx
    {
        private TextInfo _textInfo;

        public TextInfoEx()
        {
            this.Path = "";
            this.Modified = false;
            this.TextInfo = new TextInfo();
        }

        public TextInfoEx(TextInfo textInfo)
        {
            if(textInfo == null)
            {
                throw new ArgumentNullException("textInfo");
            }

            this.TextInfo = textInfo;
            // Modified is not set here and stays false, the same as with the parameterless
            // constructor.
            this.Path = "";
        }

        public string Path
        {
            get;
            set;
        }

        public bool Modified
        {
            get;
            set;
        }

        public TextInfo TextInfo
        {
            get
            {
                return _textInfo;
            }
            set
            {
                if(value == null)
                {
                    // Thrown without a parameter name.
                    throw new ArgumentNullException();
                }
                _textInfo = value;
            }
        }
    }
}
