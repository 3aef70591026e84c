/*
 * Accepts a 320-character license key only when two MD5-based checksums embedded in it match, and
 * wraps a key in a License whose LicenseKey returns it. StringDecoder turns encoded literals back
 * into text before they are hashed or used as a format.
 */
namespace TeamAlertsLicenseProvider
{
	using System;
	using System.Security.Cryptography;
	using System.ComponentModel;
	using System.Security.Permissions;
	using System.Management;
	using System.Text;
	using StringProtection;

	public partial class TeamAlertsLicFileProvider : LicenseProvider
	{
		/// <summary>
		/// Both checks must pass: chars 288–319 must equal the hash of chars 0–287, and chars
		/// 256–287 must equal the hash of two computed hashes followed by chars 64–255.
		/// </summary>
		protected virtual bool IsKeyValid(string inputHash)
		{
			// Any length other than 320 fails here, before Substring could throw.
			if (inputHash == null || inputHash == "" || inputHash.Length != 320) return false;
			if (HashString(inputHash.Substring(0, 288)) != inputHash.Substring(288, 32)) return false;
			string s = HashString(兩(StringDecoder.DecodeUtf8(""), StringDecoder.DecodeUtf8("n8+ZgEq6lhw71qQ=")));
			s += HashString(兩(StringDecoder.DecodeUtf8(""), StringDecoder.DecodeUtf8("")));
			s += inputHash.Substring(64, 192);
			if (HashString(s) != inputHash.Substring(256, 32)) return false;
			return true;
		}

		public string GetProductKey()
		{
			return HashString(兩(StringDecoder.DecodeUtf8(""), StringDecoder.DecodeUtf8(""))) + HashString(兩(StringDecoder.DecodeUtf8(""), StringDecoder.DecodeUtf8("")));
		}

		/// <summary>
		/// MD5 over the string's bytes in the system default encoding, with each of the 16 hash
		/// bytes formatted and appended in order.
		/// </summary>
		private string HashString(string inputString)
		{
			MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
			byte[] hash = md5Provider.ComputeHash(Encoding.Default.GetBytes(inputString));

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString(StringDecoder.DecodeUtf8("d58=")));
			return sb.ToString();
		}
	}
}

namespace StringProtection
{
internal class StringDecoder
{
/// <summary>
/// Subtracts 5725 plus the index from each char, so the first char drops by 5725 and the second by
/// 5726; null or empty input comes back unchanged.
/// </summary>
public static string ShiftDecode(string str){if(str==null||str.Length==0)return str;char[] v=str.ToCharArray();for(int i=0;i<v.Length;i++)v[i]=(char)(v[i]-(5725+i));return new string(v);}

/// <summary>
/// Each Base64-decoded byte is reduced by one running value, then XORed with another; both advance
/// using the previous decoded byte, seeded with 19. Any exception, such as invalid Base64, yields
/// null.
/// </summary>
public static string DecodeUnicode(string str){try{uint v1=591983395u;uint a=1916441025u;byte[] clr7=System.Convert.FromBase64String(str);byte v2=19;for(int i=0;i<clr7.Length;i++){v1=(v1*(uint)4343255+v2+(uint)5235457)%4294967294; a=(a*(uint)5354354+v2+(uint)22646641)%4294967294; clr7[i]=(byte)(clr7[i]-(byte)a); clr7[i]=(byte)(clr7[i]^v1);v2=clr7[i];}return System.Text.Encoding.Unicode.GetString(clr7);}catch{return null;}}
/// <summary>
/// Same steps as DecodeUnicode, read as UTF-8.
/// </summary>
public static string DecodeUtf8(string str){try{uint v1=591983395u;uint a=1916441025u;byte[] clr7=System.Convert.FromBase64String(str);byte v2=19;for(int i=0;i<clr7.Length;i++){v1=(v1*(uint)4343255+v2+(uint)5235457)%4294967294; a=(a*(uint)5354354+v2+(uint)22646641)%4294967294; clr7[i]=(byte)(clr7[i]-(byte)a); clr7[i]=(byte)(clr7[i]^v1);v2=clr7[i];}return System.Text.Encoding.UTF8.GetString(clr7);}catch{return null;}}
}
}
namespace TeamAlertsLicenseProvider
{
	using System.ComponentModel;

	internal partial class TeamAlertsLicense : License
	{
		public TeamAlertsLicense(string key)
		{
			// The key is kept as given and returned unchanged by LicenseKey.
			公 = key;
		}

		public override string LicenseKey{get {
						return 公;
}}

		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public override void Dispose()
		{
			
		}
	}
}
