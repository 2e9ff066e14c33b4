/*
 * Converts text made of hexadecimal digit pairs into bytes. Callers strip whitespace and check the
 * text with the first two helpers, then GetBytes walks it two characters at a time, and GetByte
 * joins each pair into one byte.
 */
using System.Text.RegularExpressions;

namespace Hex2bin.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveWhitespaces(this string text)
        {
            if(string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Only spaces, carriage returns, line feeds and tabs are removed, so any other
            // whitespace stays and then fails the hex check.
            return text.Replace(" ", "")
                       .Replace("\r", "")
                       .Replace("\n", "")
                       .Replace("\t", "");
        }

        public static bool IsHexString(this string text)
        {
            // An odd length or any character outside 0-9 and a-f, in either case, rejects the
            // text; an empty string passes.
            return text.Length % 2 == 0 &&
                   !Regex.IsMatch(text, "[^0-9a-f]", RegexOptions.IgnoreCase);
        }

        public static byte[] GetBytes(this string hexString)
        {
            var hexAsBytes = new byte[hexString.Length / 2];
            for (var index = 0; index < hexString.Length / 2; index++)
            {
                hexAsBytes[index] = GetByte(hexString[index*2], hexString[index*2 + 1]);
            }

            return hexAsBytes;
        }

        public static byte GetByte(char hex1, char hex2)
        {
            var firstValue = GetASCIIValue(hex1);
            var secondValue = GetASCIIValue(hex2);

            // The first character gives the high four bits, e.g. '4' and '1' give (4 << 4) | 1 =
            // 0x41.
            return (byte)((firstValue << 4) | secondValue);
        }

        private static byte GetASCIIValue(char value)
        {
            byte digitValue;

            if (value >= '0' && value <= '9')
            {
                digitValue = (byte) (value - '0');
            }
            else if (value >= 'A' && value <= 'F')
            {
                // In ASCII, '7' sits ten code points below 'A', so 'A' maps to 10 and 'F' to 15.
                // The last branch does the same for lowercase, since 'W' is ten below 'a'.
                digitValue = (byte) (value - '7');
            }
            else
            {
                digitValue = (byte)(value - 'W');
            }

            return digitValue;
        }
    }
}
