/*
 * Turns encoded strings back into text. ShiftDecode undoes a per-position character shift, while
 * DecodeUnicode and DecodeUtf8 run the same Base64-and-keystream byte routine and differ only in
 * how the resulting bytes become text.
 */
using System;
using System.Web;
using System.Text;

namespace Obfuscation
{
    class StringCipher //这个混淆类不要修改
    {
        //混淆算法1 (用于源码混淆时)
        public static string ShiftDecode(string str)
        {
            if (str == null || str.Length == 0)
            {
                return str;
            }

            char[] charArray = str.ToCharArray();

            for (int i = 0; i < charArray.Length; i++)
            {
                // The shift grows by one with each position, so 0x16A1 at index 0 and 0x16A2 at
                // index 1 both become 0x44.
                charArray[i] = (char)((int)charArray[i] - (0x165D + i));
            }

            return new string(charArray);
        }
        //混淆算法2 (用于字符串混淆时) (这里用了Unicode)
        public static string DecodeUnicode(string str)
        {
            try
            {
                UInt32 a = 0x2348F323;
                UInt32 b = 0x723A91C1;
                byte[] c = Convert.FromBase64String(str);
                byte d = 0x13;
                for (int i = 0; i < c.Length; i++)
                {
                    // Both keystream values advance on every byte and mix in d, the previous
                    // decoded byte (0x13 before the first), so bytes can only be decoded in order.
                    a = (a * 0x4245D7 + d + 0x4FE301) % 0xFFFFFFFE;
                    b = (b * 0x51B372 + d + 0x1598F71) % 0xFFFFFFFE;
                    // Only low bytes matter: the low byte of b is subtracted with wraparound, then
                    // the low byte of a is XORed in.
                    c[i] = (byte)(c[i]-(byte)b);
                    c[i] = (byte)(c[i] ^ a);
                    d = c[i];
                }
                return Encoding.Unicode.GetString(c);
            }
            catch
            {
                // Invalid Base64 or a null input ends up here, so callers get null instead of an
                // exception.
                return null;
            }
        }
        //混淆算法2 (用于字符串混淆时) (这里用了UTF-8)
        public static string DecodeUtf8(string str)
        {
            try
            {
                UInt32 a = 0x2348F323;
                UInt32 b = 0x723A91C1;
                byte[] c = Convert.FromBase64String(str);
                byte d = 0x13;
                for (int i = 0; i < c.Length; i++)
                {
                    a = (a * 0x4245D7 + d + 0x4FE301) % 0xFFFFFFFE;
                    b = (b * 0x51B372 + d + 0x1598F71) % 0xFFFFFFFE;
                    c[i] = (byte)(c[i] - (byte)b);
                    c[i] = (byte)(c[i] ^ a);
                    d = c[i];
                }
                return Encoding.UTF8.GetString(c);
            }
            catch
            {
                return null;
            }
        }
    }
}
