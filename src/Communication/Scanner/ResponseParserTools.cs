/*
 * Static helpers that turn a raw scan reply into text, split it into key/value pairs and check
 * single values against expected formats. A caller first makes a string with ResponseToString,
 * splits it with GetResponseValues, then validates each value with the Parse and Is methods. Those
 * methods return false rather than throw on null or malformed text. DecodeBool, with TRUE and
 * FALSE, reads booleans without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace TLOEditor.Communication.Scanner
{
    /// <summary>
    /// 
    /// </summary>
    internal class ResponseParserTools
    {
        public const string TRUE = "true";
        public const string FALSE = "false";


        /// <summary>
        /// Converts the given response date to a string.
        /// </summary>
        /// <returns>Converted data as string.</returns>
        public static String ResponseToString(byte[] response)
        {
            // A single trailing zero byte is dropped so a zero-terminated reply does not end in a
            // NUL character; only one is removed, so a reply ending in two zeros keeps one.
            if (response[response.Length - 1] == 0)
            {
                var trimmed = new byte[response.Length - 1];
                Array.Copy(response, trimmed, trimmed.Length);
                response = trimmed;
            }
            // Encoding.Default is used, so how bytes above 127 map to characters depends on the
            // runtime's default encoding.
            return System.Text.Encoding.Default.GetString(response);
        }

        /// <summary>
        /// </summary>
        /// <param name="strResponse"></param>
        /// <param name="keyValDelimiter"></param>
        /// <param name="itemDelimiter"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetResponseValues(string strResponse, string keyValDelimiter, string itemDelimiter)
        {
            var isOk = true;
            // Each character of itemDelimiter separates items on its own, so a delimiter of ",;"
            // splits on either; for example, "a=1, b = 2" gives the items "a=1" and " b = 2".
            var items = strResponse.Split(itemDelimiter.ToCharArray());
            var dict = new Dictionary<string, string>();

            foreach (var item in items)
            {
                var keyVal = item.Split(keyValDelimiter.ToCharArray());
                // An item must split into exactly two parts; "k=v=w" gives three and an empty item
                // (from an empty string or a trailing delimiter) gives one, and either makes the
                // whole result null.
                if (keyVal.Length == 2)
                {
                    keyVal[0] = keyVal[0].Trim();
                    keyVal[1] = keyVal[1].Trim();
                    // Keys are trimmed and lower-cased, values only trimmed, so " B = 2" becomes
                    // key "b" with value "2"; a key repeated in one reply makes Dictionary.Add
                    // throw ArgumentException, which is not caught here.
                    dict.Add(keyVal[0].ToLower(), keyVal[1]);
                }
                else
                {
                    isOk = false;
                    break;
                }
            }

            if (!isOk)
            {
                // One bad item discards all pairs already read, so the caller gets null rather
                // than a partial dictionary.
                return null;
            }
            return dict;
        }

        /// <summary>
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool IsHexVal(string val)
        {
            if (val == null)
            {
                return false;
            }

            // Requires the 0x or 0X prefix and at least one hex digit: "0x1F" passes, while "0x"
            // and "1F" fail.
            const string pattern = @"^0[xX][\da-fA-F]+$";

            return Regex.IsMatch(val, pattern);
        }

        /// <summary>
        /// </summary>
        /// <param name="macAddr"></param>
        /// <returns></returns>
        public static bool ParseMacAddr(string macAddr)
        {
            if (macAddr == null)
            {
                return false;
            }

            // Only the colon-separated form is accepted; a dash-separated address splits into one
            // part and fails the count check.
            var octets = macAddr.Split(new[] {':'});
            if (octets.Length != 6)
            {
                return false;
            }

            // Each of the six parts must be exactly two hex digits, so a single-digit part such as
            // "A" fails.
            var regexOctet = new Regex("^[\\da-fA-F]{2}$");

            foreach (var oct in octets)
            {
                if (!regexOctet.IsMatch(oct))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        public static bool ParseIPAddr(string ipAddr)
        {
            if (ipAddr == null)
            {
                return false;
            }
            try
            {
                // The parsed value is discarded and the call serves only as a check; anything
                // IPAddress.Parse accepts counts as valid, IPv6 text included, and only
                // FormatException becomes false.
                IPAddress.Parse(ipAddr);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="subnetmask"></param>
        /// <returns></returns>
        public static bool ParseSubnetMask(string subnetmask)
        {
            if (subnetmask == null)
            {
                return false;
            }

            const string pattern = @"^(((255\.){3}(255|254|252|248|240|224|192|128|0+))|((255\.){2}(255|254|252|248|240|224|192|128|0+)\.0)|((255\.)(255|254|252|248|240|224|192|128|0+)(\.0+){2})|((255|254|252|248|240|224|192|128|0+)(\.0+){3}))$";

            return Regex.IsMatch(subnetmask, pattern);
        }


        /// <summary>
        /// </summary>
        /// <param name="val"></param>
        /// <param name="decodedVal"></param>
        /// <returns></returns>
        public static bool DecodeBool(string val, out bool decodedVal)
        {
            decodedVal = false;
            var bRet = true;

            // The comparison ignores case, so "TRUE" and "False" decode; any other text leaves
            // decodedVal false and returns false, so only the return value tells a failure from a
            // real false.
            if (val.ToLower() == TRUE.ToLower())
            {
                decodedVal = true;
            }
            else if (val.ToLower() == FALSE.ToLower())
            {
                decodedVal = false;
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        
    }
}
