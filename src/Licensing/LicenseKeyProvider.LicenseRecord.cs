/*
 * Defines a licensing string table, a license record that encrypts and decrypts its own fields,
 * and a verifier that holds default settings and checks RSA signatures. LicenseFieldKeys loads
 * every key name from embedded string resources in its static constructor, and ISignatureProvider
 * compares and writes those names. Encrypt joins the eight record fields as key/value text,
 * encodes it as UTF-16, encrypts it with Rijndael in CBC mode using the caller's key and IV, and
 * returns Base64. Decrypt reverses those steps and assigns each pair whose key matches a field
 * key. KeyVerifier.Verify splits a length-prefixed blob into a signature and data and checks them
 * with VerifySignature against a key built by CreateRsaFromXml.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Licensing
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		internal partial class LicenseFieldKeys
		{
			/// <summary>
			/// Key names matched by Decrypt and written by Encrypt; LicenseTypeKey through
			/// CustomerNameKey name the eight record fields, and LookupKey27 names Quantity.
			/// </summary>
			internal static string LookupKey01;
			internal static string FieldSeparator;
			internal static string LicenseKeyPrefix;
			internal static string EmailKey;
			internal static string LookupKey05;
			internal static string LookupKey06;
			internal static string ChecksumKey;
			internal static string LookupKey08;
			internal static string ActivationKey;
			internal static string LookupKey10;
			internal static string LookupKey11;
			internal static string DefaultProductName;
			internal static string LookupKey13;
			internal static string LookupKey14;
			internal static string ExpirationWarningKey;
			internal static string LookupKey16;
			internal static string FileNameKey;
			internal static string CompanyKey;
			internal static string ContactKey;
			internal static string CountryKey;
			internal static string LanguageKey;
			internal static string LookupKey22;
			internal static string LookupKey23;
			internal static string LocaleKey;
			internal static string LicenseTypeKey;
			internal static string LicenseCountKey;
			internal static string LookupKey27;
			internal static string EditionKey;
			internal static string HardwareIdKey;
			internal static string IssueDateKey;
			internal static string ExpiryDateKey;
			internal static string CustomerNameKey;
			internal static string LookupKey33;
			internal static string LookupKey34;

			/// <summary>
			/// Runs before the first access to any field, so every key name is loaded before
			/// Encrypt or Decrypt reads one; each number is the resource id passed to
			/// ReadEmbeddedString.
			/// </summary>
			static LicenseFieldKeys()
			{
				LookupKey01 = Assets.Loading.ResourceLoader.ReadEmbeddedString(7710);
				FieldSeparator = Assets.Loading.ResourceLoader.ReadEmbeddedString(7760);
				LicenseKeyPrefix = Assets.Loading.ResourceLoader.ReadEmbeddedString(7776);
				EmailKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(7814);
				LookupKey05 = Assets.Loading.ResourceLoader.ReadEmbeddedString(7846);
				LookupKey06 = Assets.Loading.ResourceLoader.ReadEmbeddedString(7884);
				ChecksumKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(7926);
				LookupKey08 = Assets.Loading.ResourceLoader.ReadEmbeddedString(7968);
				ActivationKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8006);
				LookupKey10 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8044);
				LookupKey11 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8090);
				DefaultProductName = Assets.Loading.ResourceLoader.ReadEmbeddedString(8124);
				LookupKey13 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8186);
				LookupKey14 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8218);
				ExpirationWarningKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8244);
				LookupKey16 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8274);
				FileNameKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8298);
				CompanyKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8336);
				ContactKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8368);
				CountryKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8410);
				LanguageKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8446);
				LookupKey22 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8484);
				LookupKey23 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8518);
				LocaleKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8554);
				LicenseTypeKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8582);
				LicenseCountKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8588);
				LookupKey27 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8594);
				EditionKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8600);
				HardwareIdKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8606);
				IssueDateKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8612);
				ExpiryDateKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8618);
				CustomerNameKey = Assets.Loading.ResourceLoader.ReadEmbeddedString(8624);
				LookupKey33 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8630);
				LookupKey34 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8638);
			}
		}

		/// <summary>
		/// License record whose eight data fields round-trip through Encrypt and Decrypt; buffer
		/// collects the plain text during Encrypt and ends up holding the Base64 result.
		/// </summary>
		internal class ISignatureProvider
		{
			internal DateTime IssueDate;
			internal DateTime ExpiryDate;
			internal int LicenseType;
			internal int LicenseCount;
			internal int Quantity;
			internal ulong HardwareId;
			internal int Edition;
			internal string CustomerName;
			private string buffer;
			/// <summary>
			/// Both dates start as today at midnight, with the time part dropped, and Quantity
			/// starts at 1 while the other numbers stay 0, so a decrypted record missing a field
			/// keeps these defaults.
			/// </summary>
			public ISignatureProvider()
			{
				IssueDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				ExpiryDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				Quantity = 1;
				CustomerName = "";
				buffer = "";
			}
			/// <summary>
			/// Takes Base64 ciphertext e, key t and IV u. Base64 or decryption errors are raised
			/// outside the try and reach the caller, so only errors while parsing fields return
			/// false.
			/// </summary>
			internal bool Decrypt(string e, byte[] t, byte[] u)
			{
				byte[] v = Convert.FromBase64String(e);
				RijndaelManaged w = new RijndaelManaged();
				w.Mode = CipherMode.CBC;
				ICryptoTransform x = w.CreateDecryptor(t, u);
				MemoryStream y = new MemoryStream();
				CryptoStream z = new CryptoStream(y, x, CryptoStreamMode.Write);
				z.Write(v, 0, v.Length);
				z.FlushFinalBlock();
				byte[] aa = y.ToArray();
				y.Close();
				z.Close();
				// The parameter e is reused to hold the decrypted UTF-16 text.
				e = Encoding.Unicode.GetString(aa, 0, aa.Length);
				try
				{
					// Even indexes hold keys and odd ones values. With 5 parts, for example,
					// Length / 2 is 2, so two pairs are read and the trailing part is skipped.
					// Unknown keys are ignored, a repeated key leaves its last value, and fields
					// set before a failing parse keep their new values even though false is
					// returned.
					string[] ab = e.Split(new char[]{'|'});
					for(int ac = 0 ; ac < ab.Length / 2 ; ac ++)
						if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.LicenseTypeKey) LicenseType = ParseInt(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.LicenseCountKey) LicenseCount = ParseInt(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.LookupKey27) Quantity = ParseInt(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.EditionKey) Edition = ParseInt(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.HardwareIdKey) HardwareId = ParseULong(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.IssueDateKey) IssueDate = ParseDate(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.ExpiryDateKey) ExpiryDate = ParseDate(ab[ac * 2 + 1]);
						else if(ab[ac * 2] == LicenseKeyProvider.LicenseFieldKeys.CustomerNameKey) CustomerName = ab[ac * 2 + 1];
				}
				catch
				{ return false; }
				return true;
			}

			/// <summary>
			/// True only when e equals one particular embedded string.
			/// </summary>
			internal bool IsReservedValue(string e)
			{
				if(e == Assets.Loading.ResourceLoader.ReadEmbeddedString(8644)) return true;
				return false;
			}

			/// <summary>
			/// Convert.ToInt32 returns 0 for null and throws on non-numeric or out-of-range text,
			/// which Decrypt turns into false.
			/// </summary>
			internal int ParseInt(string e)
				 => Convert.ToInt32(e);

			internal ulong ParseULong(string e)
				 => Convert.ToUInt64(e);

			/// <summary>
			/// Reads year, month and day from fixed positions 0-3, 4-5 and 6-7 and ignores anything
			/// after the eighth character. Shorter input, non-digits or an invalid month or day
			/// throw.
			/// </summary>
			internal DateTime ParseDate(string e)
			{
				string t = e.Substring(0, 4);
				string u = e.Substring(4, 2);
				string v = e.Substring(6, 2);
				return new DateTime(Convert.ToInt32(t), 
					Convert.ToInt32(u), Convert.ToInt32(v));
			}

			/// <summary>
			/// Takes key e and IV t. Resets buffer, then writes the eight pairs in a fixed order,
			/// so the plain text depends only on the field values.
			/// </summary>
			internal string Encrypt(byte[] e, byte[] t)
			{
				buffer = "";
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.LicenseTypeKey);
				AppendValue(LicenseType);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.LicenseCountKey);
				AppendValue(LicenseCount);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.LookupKey27);
				AppendValue(Quantity);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.EditionKey);
				AppendValue(Edition);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.HardwareIdKey);
				AppendValue(HardwareId);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.IssueDateKey);
				AppendValue(IssueDate);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.ExpiryDateKey);
				AppendValue(ExpiryDate);
				AppendKey(LicenseKeyProvider.LicenseFieldKeys.CustomerNameKey);
				AppendValue(CustomerName);
				// UTF-16 here matches the Encoding.Unicode decoding in Decrypt, so changing one
				// side requires changing the other.
				byte[] u = Encoding.Unicode.GetBytes(buffer);
				RijndaelManaged v = new RijndaelManaged();
				v.Mode = CipherMode.CBC;
				ICryptoTransform w = v.CreateEncryptor(e, t);
				MemoryStream x = new MemoryStream();
				CryptoStream y = new CryptoStream(x, w, CryptoStreamMode.Write);
				y.Write(u, 0, u.Length);
				// FlushFinalBlock pads and writes the last block; ToArray must come after it or
				// the output would lack that block.
				y.FlushFinalBlock();
				byte[] z = x.ToArray();
				x.Close();
				y.Close();
				// The Base64 result overwrites the plain text in buffer, so a later AppendKey
				// would build on ciphertext until Encrypt resets it.
				buffer = Convert.ToBase64String(z);
				return buffer;
			}

			/// <summary>
			/// A separator is added only when buffer is non-empty, so the first key has nothing in
			/// front of it.
			/// </summary>
			internal void AppendKey(string e)
			{
				if(buffer.Length > 0) buffer += Assets.Loading.ResourceLoader.ReadEmbeddedString(8650);
				buffer += e;
			}

			/// <summary>
			/// Writes a separator and then the value, chosen by its exact boxed type. Only int,
			/// DateTime, ulong and string are accepted; null or any other type, such as long,
			/// reaches the throw.
			/// </summary>
			internal void AppendValue(object e)
			{
				buffer += Assets.Loading.ResourceLoader.ReadEmbeddedString(8656);
				if(e is int)
				{
					buffer += ((int)e).ToString();
					return;
				}
				else if(e is DateTime)
				{
					// Year, month and day are each formatted with an embedded format string and
					// joined with nothing between them, and ParseDate reads them back by fixed
					// character positions.
					buffer += ((DateTime)e).Year.ToString(Assets.Loading.ResourceLoader.ReadEmbeddedString(8662)) 
						+ ((DateTime)e).Month.ToString(Assets.Loading.ResourceLoader.ReadEmbeddedString(8670)) 
						+ ((DateTime)e).Day.ToString(Assets.Loading.ResourceLoader.ReadEmbeddedString(8678));
					return;
				}
				else if(e is ulong)
				{
					buffer += ((ulong)e).ToString();
					return;
				}
				else if(e is string)
				{
					buffer += e.ToString();
					return;
				}
				// Reached only for values of an unsupported type.
				throw new Exception(Assets.Loading.ResourceLoader.ReadEmbeddedString(8686));
			}
		}

		private partial class KeyVerifier
		{
			internal string Text;
			internal ArrayList Items;
			internal bool Flag01;
			internal bool Flag02;
			internal bool Flag03;
			internal bool Flag04;
			internal bool Flag05;
			internal string Text2;
			internal bool Flag06;
			internal bool Flag07;
			internal bool Flag08;
			internal bool Flag09;
			internal bool Flag10;
			internal bool Flag11;
			internal bool Flag12;
			internal string Text3;
			internal bool Flag13;
			internal bool Flag14;
			internal bool Flag15;
			internal string Text4;
			internal string ProductName;
			internal int Number01;
			internal int Number02;
			internal bool Flag16;
			internal bool Flag17;
			internal int Number03;
			internal bool Flag18;
			internal DateTime CheckDate;
			internal bool Flag19;
			internal int Number04;
			internal bool Flag20;
			internal int Number05;
			internal bool Flag21;
			internal int Number06;
			internal bool Flag22;
			internal int Number07;
			internal bool Flag23;
			internal bool Flag24;
			internal bool Flag25;
			internal bool Flag26;
			internal bool Flag27;
			internal bool Flag28;
			internal bool Flag29;
			internal bool Flag30;
			internal bool Flag31;
			internal bool Flag32;
			internal bool Flag33;
			internal bool Flag34;
			internal bool Flag35;
			internal bool Flag36;
			internal string Message01;
			internal string Message02;
			internal string Message03;
			internal string Message04;
			internal string Message05;
			internal string Message06;
			internal string Message07;
			internal string Message08;
			internal string Message09;
			internal string Message10;
			internal Hashtable Table;
			/// <summary>
			/// Fields not set here keep their defaults, false for flags and 0 for numbers.
			/// CheckDate is one day after the moment of construction, including its time part.
			/// ProductName starts as the shared default key name.
			/// </summary>
			public KeyVerifier()
			{
				Text = "";
				Items = new ArrayList();
				Flag01 = true;
				Flag02 = true;
				Text2 = "";
				Flag07 = true;
				Flag10 = true;
				Text3 = "";
				Flag13 = true;
				Text4 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8722);
				ProductName = LicenseKeyProvider.LicenseFieldKeys.DefaultProductName;
				Number01 = 5;
				Number03 = 31;
				CheckDate = DateTime.Now.AddDays(1);
				Number04 = 20;
				Number05 = 10;
				Number06 = 60;
				Number07 = 1;
				Flag24 = true;
				Flag25 = true;
				Flag26 = true;
				Flag27 = true;
				Flag28 = true;
				Flag29 = true;
				Flag30 = true;
				Flag31 = true;
				Flag32 = true;
				Flag33 = true;
				Flag34 = true;
				Flag35 = true;
				Message01 = Assets.Loading.ResourceLoader.ReadEmbeddedString(8740);
				Message02 = Assets.Loading.ResourceLoader.ReadEmbeddedString(9052);
				Message03 = Assets.Loading.ResourceLoader.ReadEmbeddedString(9274);
				Message04 = Assets.Loading.ResourceLoader.ReadEmbeddedString(9702);
				Message05 = Assets.Loading.ResourceLoader.ReadEmbeddedString(9972);
				Message06 = Assets.Loading.ResourceLoader.ReadEmbeddedString(10146);
				Message07 = Assets.Loading.ResourceLoader.ReadEmbeddedString(10480);
				Message08 = Assets.Loading.ResourceLoader.ReadEmbeddedString(10534);
				Message09 = "";
				Message10 = Assets.Loading.ResourceLoader.ReadEmbeddedString(10696);
				Table = new Hashtable();
			}

			/// <summary>
			/// The blob starts with a little-endian Int32 length N, followed by N signature bytes,
			/// and the rest is the signed data. For a 100-byte blob with N = 64, bytes 4-67 are the
			/// signature and the last 32 bytes (100 - 4 - 64) are the data. Any exception returns
			/// false.
			/// </summary>
			internal bool Verify(byte[] e)
			{
				try
				{
					MemoryStream t = new MemoryStream(e);
					BinaryReader u = new BinaryReader(t);
					t.Position = 0;
					byte[] v = u.ReadBytes(u.ReadInt32());
					// If N exceeds the bytes left, v comes back short and the computed count goes
					// negative, which throws and so returns false.
					byte[] w = u.ReadBytes((int)(t.Length - 4 - v.Length));
					u.Close();
					// The public key is rebuilt from its embedded XML on every call.
					if(LicenseKeyProvider.VerifySignature(LicenseKeyProvider.CreateRsaFromXml(Assets.Loading.ResourceLoader.ReadEmbeddedString(10718)), w, v)) return true;
					return false;
				}
				catch
				{ return false; }
			}
		}

		/// <summary>
		/// True when signature is rsa's SHA-1 signature of data.
		/// </summary>
		internal static bool VerifySignature(RSACryptoServiceProvider rsa, byte[] data, byte[] signature)
			=> rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);

		/// <summary>
		/// A key read from the XML form that RSA.ToXmlString writes; other text throws.
		/// </summary>
		internal static RSACryptoServiceProvider CreateRsaFromXml(string xml)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			// A new provider is made on each call, so keys loaded here are never shared between
			// callers.
			rsa.FromXmlString(xml);
			return rsa;
		}
	}

}
