/*
 * Reverses two text encodings with static, stateless methods. ShiftDecode subtracts a
 * position-dependent offset from each character. DecodeUnicode and DecodeUtf8 run the same byte
 * loop on Base64 input: two modular mask sequences, chained through each previously decoded byte,
 * undo each byte before the result is read as UTF-16 or UTF-8.
 */
using System;
using System.Text;

namespace StringCodec
{
    class StringDecoder
    {
        static public string ShiftDecode(string str)
        {
            // Null and empty input come back unchanged.
            if (str == null || str.Length == 0) return str;
            char[] data = str.ToCharArray();
            for (int i = 0; i < data.Length; ++i)
                data[i] -= (char)((ushort)(5725) + i);
            return new string(data);
        }

        static public string DecodeUnicode(string str)
        {
            try
            {
                uint mask1 = 591983395, mask2 = 1916441025;
                byte[] data = Convert.FromBase64String(str);
                byte key = 19;
                for (int i = 0; i < data.Length; i++)
                {
                    mask1 = (mask1 * (uint)4343255 + key + (uint)5235457) % ((uint)4294967294);
                    mask2 = (mask2 * (uint)5354354 + key + (uint)22646641) % ((uint)4294967294);

                    data[i] -= (byte)mask2;
                    data[i] ^= (byte)mask1;

                    // The next mask step depends on this decoded byte, so one wrong input byte
                    // changes every byte after it.
                    key = data[i];
                }

                return System.Text.UnicodeEncoding.Unicode.GetString(data);
            }
            catch
            {
            }
            // Invalid Base64, null input or any other exception ends here as null.
            return null;
        }

        static public string DecodeUtf8(string str)
        {
            try
            {
                uint mask1 = 591983395, mask2 = 1916441025;
                byte[] data = Convert.FromBase64String(str);
                byte key = 19;
                for (int i = 0; i < data.Length; i++)
                {
                    mask1 = (mask1 * (uint)4343255 + key + (uint)5235457) % ((uint)4294967294);
                    mask2 = (mask2 * (uint)5354354 + key + (uint)22646641) % ((uint)4294967294);

                    data[i] -= (byte)mask2;
                    data[i] ^= (byte)mask1;

                    key = data[i];
                }

                return System.Text.Encoding.UTF8.GetString(data);
            }
            catch
            {
            }
            return null;
        }
    }
}
