/*
 * Decides when a reply gathered in the base ComJob buffer is complete, scanning its bytes
 * incrementally over repeated calls. CheckResponseComplete resumes at _position, counts braces
 * outside quoted strings and tracks backslash escapes inside them. A reply ends when its first
 * brace block closes, or when a semicolon appears outside quotes while braces are balanced. Bytes
 * after the end are cut off, and ClearResponse resets the scan counters together with the base
 * buffer.
 */
using System;
using System.Text;
using System.Windows;

namespace TLOEditor.Communication
{
    /// <summary>
    /// </summary>
    public class TLOPropertyComJob : ComJob
    {
        #region Member

        /// <summary>
        /// 
        /// </summary>
        private readonly byte _openingBracket;

        /// <summary>
        /// 
        /// </summary>
        private readonly byte _closingBracket;

        /// <summary>
        /// 
        /// </summary>
        private readonly byte _quotationMark;

        /// <summary>
        /// 
        /// </summary>
        private readonly byte _terminator;

        /// <summary>
        /// 
        /// </summary>
        private readonly byte _escMark;

        /// <summary>
        /// 
        /// </summary>
        private int _openingBracketCount;

        /// <summary>
        /// 
        /// </summary>
        private int _closingBracketCount;

        /// <summary>
        /// 
        /// </summary>
        private int _quotationMarkCount;

        /// <summary>
        /// 
        /// </summary>
        private int _position;

        /// <summary>
        /// 
        /// </summary>
        private bool _escMarkDetected;

        /// <summary>
        /// 
        /// </summary>
        private readonly int _codePage = 1252;

        #endregion

        #region Constructor

        /// <summary>
        /// </summary>
        public TLOPropertyComJob(byte[] data, int codePage)
            : base(data)
        {
            // Each marker is the first byte of its character in the given code page, so the scan
            // compares single bytes; the constructor always replaces the 1252 initializer.
            _codePage = codePage;
            _openingBracket = Encoding.GetEncoding(_codePage).GetBytes("{")[0];
            _closingBracket = Encoding.GetEncoding(_codePage).GetBytes("}")[0];
            _quotationMark = Encoding.GetEncoding(_codePage).GetBytes("\"")[0];
            _terminator = Encoding.GetEncoding(_codePage).GetBytes(";")[0];
            _escMark = Encoding.GetEncoding(_codePage).GetBytes("\\")[0];
        }

        #endregion

        #region IComProtocolEx Members

        /// <summary>
        /// Codepage
        /// </summary>
        public int CodePage
        {
            get { return _codePage; }
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public override bool CheckResponseComplete()
        {
            // Resuming at _position means no byte is counted twice; the counters carry over
            // between calls until ClearResponse.
            for (var count = _position; count < Response.Length; count++)
            {
                // An even quote count means the byte is outside a string, so braces inside strings
                // are ignored.
                if (Response[count] == _openingBracket && (_quotationMarkCount == 0 || _quotationMarkCount % 2 == 0))
                {
                    _openingBracketCount = _openingBracketCount + 1;
                }
                else if (Response[count] == _closingBracket && (_quotationMarkCount == 0 || _quotationMarkCount % 2 == 0))
                {
                    _closingBracketCount = _closingBracketCount + 1;
                }
                else if ((Response[count] == _quotationMark) && !_escMarkDetected)
                {
                    _quotationMarkCount++;
                }
                else if (Response[count] == _escMark && _quotationMarkCount % 2 != 0)
                {
                    // A backslash escapes the next byte, so an escaped backslash escapes nothing.
                    _escMarkDetected = !_escMarkDetected;
                }
                else if (Response[count] != _escMark)
                {
                    // Any byte other than a backslash ends a pending escape, so an escape covers
                    // only the byte right after it.
                    _escMarkDetected = false;
                }

                var termin = (Response[count] == _terminator) && (_quotationMarkCount == 0 || _quotationMarkCount % 2 == 0);

                // Example: for {"a":"}"} the inner } comes at an odd quote count and is skipped;
                // the final } at index 8 makes one open and one closed, and the reply is cut to 9
                // bytes.
                if (_openingBracketCount != 0 && _openingBracketCount == _closingBracketCount)
                {
                    TrimResponse(count + 1);
                    return true;
                }
                // The brace check above already returns once any block has closed, so this only
                // fires when no braces were seen: a semicolon outside strings then ends a plain
                // reply.
                if (termin && _openingBracketCount == _closingBracketCount)
                {
                    TrimResponse(count + 1);
                    return true;
                }
            }
            _position = Response.Length;
            return false;
        }

        /// <summary>
        /// </summary>
        public override void ClearResponse()
        {
            base.ClearResponse();
            _openingBracketCount = 0;
            _closingBracketCount = 0;
            _quotationMarkCount = 0;
            _position = 0;
            _escMarkDetected = false;
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// </summary>
        /// <param name="length"></param>
        private void TrimResponse(int length)
        {
            var resp = Response;
            // Only a buffer with bytes past the end is rebuilt, and its ClearResponse call also
            // resets the counters; when the end is the last byte, the buffer and counters stay
            // unchanged.
            if (resp.Length > length)
            {
                var newResponse = new byte[length];
                Array.Copy(resp, newResponse, length);
                ClearResponse();
                AddToResponse(newResponse);
            }
        }

        #endregion
    }
}
