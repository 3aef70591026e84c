namespace TeamAlerts.Strings {
    using System;
    using System.Text;
    
    /// <summary>
    ///   Decodes string literals stored in encoded form
    /// </summary>
    internal class string_constants {

        public static string Unshift(string _X)
        {
            if (_X == null || _X.Length == 0)
                return _X;
            char[] chs = _X.ToCharArray();
            for (int ix = 0; ix < chs.Length; ix++)
            {
                chs[ix] = (char)((ushort)chs[ix] - (ushort)(5725 + ix));
            }
            return new string(chs);
        }

        public static string Decrypt(string javelinToolkit)
        {
            try
            {
                uint reserram = 591983395;
                uint fileram = 1916441025;
                byte[] w = Convert.FromBase64String(javelinToolkit);
                byte tastlen = 19;
                for (int ix = 0; ix < w.Length; ix++)
                {
                    reserram = (reserram * 4343255 + tastlen + 5235457) % 4294967294;
                    fileram = (fileram * 5354354 + tastlen + 22646641) % 4294967294;

                    w[ix] = (byte)(w[ix] - (byte)fileram);
                    w[ix] = (byte)(w[ix] ^ reserram);
                    tastlen = w[ix];
                }

                return System.Text.Encoding.Unicode.GetString(w);
            }
            catch
            {
                return null;
            }
        }

        public static string DecryptUtf8(string javelinToolkit)
        {
            try
            {
                uint reserram = 591983395;
                uint fileram = 1916441025;
                byte[] w = Convert.FromBase64String(javelinToolkit);
                byte tastlen = 19;

                for (int ix = 0; ix < w.Length; ix++)
                {
                    reserram = (reserram * 4343255 + tastlen + 5235457) % 4294967294;
                    fileram = (fileram * 5354354 + tastlen + 22646641) % 4294967294;

                    w[ix] = (byte)(w[ix] - (byte)fileram);
                    w[ix] = (byte)(w[ix] ^ reserram);
                    tastlen = w[ix];
                }

                return System.Text.Encoding.UTF8.GetString(w);
            }
            catch
            {
                return null;
            }
        }
    }

}
