/*
 * Turns stored strings back into readable text. Each static method works on its own input and
 * keeps no state between calls. The two Decode methods run the same byte transform and differ only
 * in the text encoding they apply at the end.
 */
namespace StringEncoding
{
    internal class StringDecoder
    {
        public static string Unshift(string str)
        {
            // Null or empty input is returned as is.
            if (str == null || str.Length == 0)
                return str;

            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] - (ushort)(5725 + i));

            return new string(chars);
        }

        public static string DecodeUnicode(string str)
        {
            try
            {
                uint num1 = 591983395u;
                uint num2 = 1916441025u;

                byte[] bytes = System.Convert.FromBase64String(str);

                byte prev = 19;

                for (int i = 0; i < bytes.Length; i++)
                {
                    // Both generators step once per byte and take in the previous decoded byte, so
                    // one wrong byte changes every byte after it.
                    num1 = (num1 * 4343255u + prev + 5235457u) % 4294967294u;
                    num2 = (num2 * 5354354u + prev + 22646641u) % 4294967294u;

                    // Only the low byte of each generator value takes effect, because each result
                    // is cast to byte.
                    bytes[i] = (byte)(bytes[i] - (byte)(num2));
                    bytes[i] = (byte)(bytes[i] ^ num1);

                    prev = bytes[i];
                }
                return System.Text.Encoding.Unicode.GetString(bytes);
            }
            catch
            {
                // Invalid Base64 or any other failure gives null instead of an exception.
                return null;
            }
        }

        public static string DecodeUtf8(string str)
        {
            try
            {
                uint num1 = 591983395u;
                uint num2 = 1916441025u;

                byte[] bytes = System.Convert.FromBase64String(str);

                byte prev = 19;

                for (int i = 0; i < bytes.Length; i++)
                {
                    num1 = (num1 * 4343255u + prev + 5235457u) % 4294967294u;
                    num2 = (num2 * 5354354u + prev + 22646641u) % 4294967294u;

                    bytes[i] = (byte)(bytes[i] - (byte)(num2));
                    bytes[i] = (byte)(bytes[i] ^ num1);

                    prev = bytes[i];
                }
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return null;
            }
        }
    }
}
