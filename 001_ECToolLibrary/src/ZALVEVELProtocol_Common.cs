/*
 * Turns text of hexadecimal digits into a byte array, either by cutting it into two-character
 * pairs or by splitting it on the given delimiters, then parsing each piece in base 16.
 */
using System;

namespace ECToolLibrary
{
    class ZALVEVELProtocol_Common
    {
        public static byte[] MakeHex(string IN_String,
                                     char[] IN_delimeter = null)
        {
            string[] HexValuesSplit = null;

            if (IN_delimeter == null)
            {
                // An odd trailing character is dropped, e.g. "ABC" gives a length of 1 and yields
                // only 0xAB.
                int nLength = IN_String.Length / 2;

                HexValuesSplit = new string[nLength];
                for (int x = 0; x < nLength; x++)
                {
                    HexValuesSplit[x] = IN_String.Substring(x * 2, 2);
                }
            }
            else
            {
                HexValuesSplit = IN_String.Split(IN_delimeter);
            }

            int len = HexValuesSplit.Length;

            byte[] tByte = new byte[len];

            for (int i = 0; i < len; i++)
            {
                // Convert.ToByte with base 16 throws on a piece that is not valid hex.
                tByte[i] = Convert.ToByte(HexValuesSplit[i], 16);
            }

            return tByte;
        }
    }
}
