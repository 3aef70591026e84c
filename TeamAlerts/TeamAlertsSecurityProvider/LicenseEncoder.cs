using System;
using System.IO;
using System.Security.Cryptography;

namespace TeamAlertsSecurityProvider
{
    partial class LicenseEncoder
    {
        /// <summary>
        /// Encrypts data with the given algorithm's key and IV.
        /// </summary>
        private byte[] 册(SymmetricAlgorithm alg, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();
            byte[] enc = ms.ToArray();
            cs.Close();
            return enc;
        }

        /// <summary>
        /// Decrypts enc with the given algorithm's key and IV, giving its first length bytes; a wrong key
        /// throws when the padding does not check.
        /// </summary>
        private byte[] 冏(SymmetricAlgorithm alg, byte[] enc, int length)
        {
            CryptoStream cs = new CryptoStream(new MemoryStream(enc), alg.CreateDecryptor(), CryptoStreamMode.Read);
            byte[] data = new byte[length];
            int read = 0, n;
            while (read < length && (n = cs.Read(data, read, length - read)) > 0)
                read += n;
            cs.Close();
            return data;
        }
    }
}
