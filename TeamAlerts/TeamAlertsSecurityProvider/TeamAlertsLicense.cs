/*
 * Guards a trial and subscription license stored in the database through DBAdapter. LicenseEncoder
 * derives a DES key and IV from the MD5 of one serialized date and encrypts a second date followed
 * by its MD5. VerifyDates decrypts such a token and checks that date against its hash.
 * SecurityProvider skips its checks when LicenseManager accepts the type. Otherwise it creates,
 * verifies and re-issues the token in the first subscription row, or compares a double SHA-256 of
 * a subscription's fields with its RH value.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using DBAdapter;
using TeamAlertsLicenseProvider;
using System.Security.Cryptography;


namespace TeamAlertsSecurityProvider
{ 
    partial class LicenseEncoder
    {
        public byte[] ComputeHash(HashAlgorithm alg, byte[] data)
        {
            return alg.ComputeHash(data);
        }
        private SymmetricAlgorithm CreateCipher(byte[] key, byte[] iv)
        {
            // DES takes an 8-byte key and IV, which the two MD5 halves supply.
            SymmetricAlgorithm rij = new DESCryptoServiceProvider();
            rij.Key = key;
            rij.IV = iv;
            return rij;
        }
        public byte[] EncryptDates(byte[] d0, byte[] dz)
        {
            HashAlgorithm md5 = new MD5CryptoServiceProvider();
            byte[] hash = ComputeHash(md5, d0);

            byte[] key = new byte[8]; // Use only first 8 bytes for key.
            byte[] iv = new byte[8]; // Use the rest as a iv.
            Array.Copy(hash, 0, key, 0, key.Length);
            Array.Copy(hash, key.Length, iv, 0, iv.Length);

            byte[] hash1 = ComputeHash(md5, dz);
            // The plaintext is the date bytes followed by their 16-byte MD5, so an 8-byte date
            // gives 24 bytes; the buffer goes to 册 with the cipher.
            byte[] mix = new byte[dz.Length + hash1.Length];
            Array.Copy(dz, 0, mix, 0, dz.Length);
            Array.Copy(hash1, 0, mix, dz.Length, hash1.Length);
            SymmetricAlgorithm rij = CreateCipher(key, iv);
            byte[] enc = 册(rij, mix);
            return enc;
        }
       
        public int VerifyDates(byte[] d0, byte[] dz, byte[] enc)
        {
            HashAlgorithm md5 = new MD5CryptoServiceProvider();
            byte[] hash = ComputeHash(md5, d0);

            byte[] key = new byte[8]; // Use only first 8 bytes for key.
            byte[] iv = new byte[8]; // Use the rest as a iv.
            Array.Copy(hash, 0, key, 0, key.Length);
            Array.Copy(hash, key.Length, iv, 0, iv.Length);
            SymmetricAlgorithm rij = CreateCipher(key, iv);
            byte[] hash1 = new byte[16];
            int result = -1;
            try
            {
                // 冏 receives the expected plaintext length, and any exception it or the copies
                // raise makes the result -1.
                byte[] mix = 冏(rij, enc, dz.Length + hash1.Length);
                // The caller's dz array is overwritten with the decrypted date, so the check below
                // ties that date to its stored hash rather than to the value passed in.
                Array.Copy(mix, 0, dz, 0, dz.Length);
                // Offset 8 equals dz.Length only for 8-byte dates, which is what the shown caller
                // passes.
                Array.Copy(mix, 8, hash1, 0, hash1.Length);
                byte[] hash0 = ComputeHash(md5, dz);

                result = 0;
                // OR-ing every byte difference leaves 0 only when all 16 bytes match, and any
                // mismatch gives a nonzero value.
                for (int i = 0; i < hash1.Length; i++)
                    result |= hash1[i] ^ hash0[i];
            }
            catch (Exception)
            {
                result = -1;
            }
            return result;
        }
        public byte[] HashSubscription(DateTime d0, int id, int sid, DateTime cd, string pug, string wif, string em)
        {
            SHA256 sha = SHA256.Create();
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Field order and types fix the hashed bytes, so reordering them changes every hash
            // compared against RH.
            bw.Write(id);
            bw.Write(cd.ToBinary());

            // Null strings are skipped, while an empty string still writes its length prefix, so
            // null and empty hash differently.
            if (pug != null)
                bw.Write(pug);
            if (wif != null)
                bw.Write(wif);
            if (em != null)
                bw.Write(em);

            bw.Write(d0.ToBinary());
            bw.Write(sid);

            byte[] ordata = ms.ToArray();
            bw.Close();
            ms.Close();
            return ComputeHash(sha, ordata);
        }
    }
    /// <summary>
    /// The LicenseManager.IsValid calls below consult the provider named here.
    /// </summary>
    [LicenseProvider(typeof(TeamAlertsLicFileProvider))]
    public class SecurityProvider
    {
        
        public bool SubsNIsValid(DateTime Date0, SubscriptionEmailGroup SubsN)
        {
            bool result = false;
            // With a valid license no hash is checked; otherwise RH must equal the Base64 hash
            // built with this Date0.
            if (!LicenseManager.IsValid(typeof(SecurityProvider)))
            {
                byte[] subsdata = this.GetSubsNHash(Date0, SubsN);
                string subsN_from_file;
                subsN_from_file = System.Convert.ToBase64String(subsdata);
                if (subsN_from_file == SubsN.RH)
                { 
                    result = true; 
                }
            }
            else
            {
                result = true;
            }
            return result;
        }
        private static bool IsTrialPeriodValid(DateTime Date0, DateTime DateL)
        {
            // Example: created 31 days ago at midnight and checked at noon today gives Days 31 and
            // fails, while 30 days still passes.
            TimeSpan difference = (DateTime.Now - Date0);
            DateTime Date0wodata = DateTime.Now;
            DateTime Datewodata = DateL;
            var time = Date0wodata - Datewodata;
            // Convert.ToInt32 throws OverflowException when the span exceeds about 68 years of
            // seconds.
            int dsc = Convert.ToInt32(difference.TotalSeconds);
            int zero = 0;
            const int monthtime = 30; 

            // Fails when either date lies in the future or more than 30 whole days have passed
            // since Date0.
            if ((dsc < zero) ||
                (difference.Days > monthtime) ||
                (Convert.ToInt32(time.TotalSeconds) < 0))
            { 
                return false;
            }
            return true;
        }
        public byte[] GetSubsNHash(DateTime Date0, SubscriptionEmailGroup SubsN)
        {
            LicenseEncoder Encoder = new LicenseEncoder();
            byte[] subsdata = Encoder.HashSubscription(Date0, 
                               SubsN.Id,
                               SubsN.SubscriptionId,
                               SubsN.DateCreated,
                               SubsN.ProjectUserGroups,
                               SubsN.WorkitemFields,
                               SubsN.Emails);
            // The fields end up hashed twice with SHA-256.
            return Encoder.ComputeHash(SHA256.Create(), subsdata);
        }
        public bool CheckOnRequestLicenseIsValid()
        {
            bool result = true;
            DateTime date0 = new DateTime();
            DateTime date1 = new DateTime();
            LicenseEncoder Encoder = new LicenseEncoder();
            SubscriptionEmailGroup subs = DBAdapter.DBAdapter.Instance.GetSubs0();
            
            // Without a first row, one is created dated today with a token for (today, today), and
            // the request passes.
            if (subs == null)
            {
                
                date0 = normalizeSubsN(System.DateTime.Now);
                date1 = normalizeSubsN(System.DateTime.Now);
                DBAdapter.DBAdapter.Instance.AddSubscriptionEmailGroup(new SubscriptionEmailGroup(0, "", "", "", normalizeSubsN(System.DateTime.Now),
                                                                                                            GetStrHashByDate2(date0, date1)));
               
            }
            else if (!LicenseManager.IsValid(typeof(SecurityProvider)))
            {
                // Both dates are normalized to midnight before ToBinary, so the key and date bytes
                // depend only on the calendar day.
                byte[] date0State = BitConverter.GetBytes(normalizeSubsN(subs.DateCreated).ToBinary());

                byte[] date1State = BitConverter.GetBytes(normalizeSubsN(DateTime.Now).ToBinary());
                byte[] enc = Convert.FromBase64String(subs.RH);
                int status = Encoder.VerifyDates(date0State, date1State, enc);
                // Only a token that decrypts under the creation-date key and passes its hash check
                // goes on to the 30-day test.
                if (status == 0)
                {
                    if (IsTrialPeriodValid(normalizeSubsN(subs.DateCreated), normalizeSubsN(System.DateTime.Now)))
                    {
                        date0 = normalizeSubsN(subs.DateCreated);
                        date1 = normalizeSubsN(System.DateTime.Now);
                        // A passing check re-issues the token with today's date, sets Id to 1 and
                        // saves the row.
                        subs.RH = GetStrHashByDate2(date0, date1);
                        subs.Id = 1;
                        DBAdapter.DBAdapter.Instance.UpdateSubscriptionEmailGroup(subs);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        private string GetStrHashByDate2(DateTime d0, DateTime dz)
        {
            LicenseEncoder Encoder = new LicenseEncoder();
            byte[] enc = Encoder.EncryptDates(BitConverter.GetBytes(d0.ToBinary()), BitConverter.GetBytes(dz.ToBinary()));
            return System.Convert.ToBase64String(enc); 
        }
        private DateTime normalizeSubsN(DateTime date)
        {
            // The new value drops the time of day and has DateTimeKind Unspecified, so equal days
            // give equal ToBinary values.
            var DateFormat = new DateTime(date.Year, date.Month, date.Day);
            return DateFormat;
        }


    }
}
