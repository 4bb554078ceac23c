/*
 * Orders strings such as serial port names so that a trailing number compares by value, putting
 * "COM2" before "COM10". Compare walks both strings one character at a time. At the first
 * difference it uses plain character order, unless both characters are digits inside each string's
 * trailing digit run; in that case it subtracts the two trailing numbers. When one string is a
 * prefix of the other, the shorter sorts first, and null arguments throw.
 */
using System;
using System.Collections.Generic;

namespace TLOEditor.Components.Helper
{
    internal class ComPortComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if(x == null)
            {
                throw new ArgumentNullException("x");
            }
            if(y == null)
            {
                throw new ArgumentNullException("y");
            }
            if(x.Length == 0 && y.Length == 0)
            {
                return 0;
            }

            int xDigits = this.NumberDigits(x);
            int yDigits = this.NumberDigits(y);
            int index = 0;
            for(; index < x.Length; index++)
            {
                // All of y matched the start of a longer x, so x sorts after y.
                if(index >= y.Length)
                {
                    return 1;
                }

                char xChar = x[index];
                char yChar = y[index];
                int xNumber;
                int yNumber;
                int result = xChar.CompareTo(yChar);
                if(result != 0)
                {
                    if(int.TryParse(new string(xChar, 1), out xNumber) && int.TryParse(new string(yChar, 1), out yNumber))
                    {
                        // Compares by number only when both differing characters lie in each
                        // string's trailing run of digits. "COM2" against "COM10": x has 1 digit
                        // from index 3, y has 2, giving 2 - 10 = -8; "COM19" against "COM100"
                        // gives 19 - 100.
                        if(index >= x.Length - xDigits && index >= y.Length - yDigits)
                        {
                            int.TryParse(x.Substring(x.Length - xDigits), out xNumber);
                            int.TryParse(y.Substring(y.Length - yDigits), out yNumber);
                            return xNumber - yNumber;
                        }
                        return result;
                    }
                    return result;
                }
            }

            // All of x matched the start of a longer y, so x sorts first; equal strings fall
            // through to 0.
            if(index < y.Length)
            {
                return -1;
            }

            return 0;
        }

        private int NumberDigits(string value)
        {
            if(value == null)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            int count = 0;
            int digit;
            // Counts digits backwards from the end until the first non-digit: "COM12" gives 2,
            // "COM" gives 0.
            for(int index = value.Length - 1; index >= 0; index--)
            {
                if(!int.TryParse(value.Substring(index, 1), out digit))
                {
                    break;
                }
                count++;
            }

            return count;
        }
    }
}
