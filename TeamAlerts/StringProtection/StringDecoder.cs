/*
 * Turns encoded strings back into text in two ways. DecodeShifted subtracts a position-dependent
 * amount from each character. DecodeUnicode and DecodeUtf8 base64-decode the input, pass the bytes
 * through DecodeBytes, and read the result as UTF-16 or UTF-8. DecodeBytes carries two running
 * values that step once per byte and take in the previous decoded byte, so the bytes must be
 * decoded in order from the start.
 */
using System;
using System.Text;

namespace StringProtection
{
    internal class StringDecoder
    {
        public static string DecodeShifted(string str)
        {
            // Null and empty input come back unchanged.
            if (str == null || str.Length == 0)
            {
                return str;
            }
            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // The amount grows by one per position, so index 2 subtracts 5727, and the
                // subtraction wraps within 16 bits.
                chars[i] = (char)(chars[i] - (ushort)(5725 + i));
            }
            return new string(chars);
        }

        public static string DecodeUnicode(string str)
        {
            try
            {
                return Encoding.Unicode.GetString(DecodeBytes(str));
            }
            catch
            {
                // Bad base64, null input or any other failure yields null instead of an exception,
                // so callers must handle null.
                return null;
            }
        }

        public static string DecodeUtf8(string str)
        {
            try
            {
                return Encoding.UTF8.GetString(DecodeBytes(str));
            }
            catch
            {
                return null;
            }
        }

        private static byte[] DecodeBytes(string str)
        {
            uint first = 591983395u;
            uint second = 1916441025u;
            byte[] data = Convert.FromBase64String(str);
            byte previous = 19;
            for (int i = 0; i < data.Length; i++)
            {
                // Each step feeds back the previous decoded byte, so one wrong input byte alters
                // every byte after it.
                first = (first * 4343255u + previous + 5235457u) % 4294967294u;
                second = (second * 5354354u + previous + 22646641u) % 4294967294u;
                // Only the low byte of each running value affects the result of the subtraction
                // and the XOR.
                data[i] = (byte)(data[i] - (byte)second);
                data[i] = (byte)(data[i] ^ first);
                previous = data[i];
            }
            return data;
        }
    }
}
