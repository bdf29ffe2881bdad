using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Licensing
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		internal static object StateLock;
		internal static object SyncRoot;
		internal static SortedList LicenseCache;
		internal static SortedList KeyCache;
		internal static bool IsLoaded;
		internal static bool IsValidated;
		internal static byte[] RawData;
		internal static byte[] CipherKey;
		internal static byte[] CipherIV;
		internal static string LicenseText;
		internal static License CurrentLicense;
		internal static string KeyText;
		internal static string OwnerName;
		internal static string MachineId;
		internal static bool IsTrial;
		internal static string ProductId;
		internal static bool IsExpired;
		internal static string ProductVersion;
		internal static bool IsRegistered;
		internal static string Signature;
		internal static bool IsChecked;
		internal static string ExpiryText;
		internal static bool HasError;
		internal static string EditionName;
		internal static bool IsDesignTime;
		internal static string ErrorMessage;
		internal static bool IsInitialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static LicenseKeyProvider()
		{
			// Runs once before the type is first used, so every field below starts in a known
			// state.
			StateLock = new object();
			SyncRoot = new object();
			LicenseCache = new SortedList();
			KeyCache = new SortedList();
			IsLoaded = false;
			IsValidated = false;
			// An empty array, not null, so reading its length needs no null check.
			RawData = new byte[0];
			CipherKey = new byte[32];
			CipherIV = new byte[16];
			LicenseText = "";
			// The only field here left null; the text fields start empty.
			CurrentLicense = null;
			KeyText = "";
			OwnerName = "";
			MachineId = "";
			IsTrial = false;
			ProductId = "";
			IsExpired = false;
			ProductVersion = "";
			IsRegistered = false;
			Signature = "";
			IsChecked = false;
			ExpiryText = "";
			HasError = false;
			EditionName = "";
			IsDesignTime = false;
			ErrorMessage = "";
			IsInitialized = false;
		}

		/// <summary>
		/// The licence that a check grants: its key is the Base64 text of the signed record.
		/// </summary>
		private class KeyLicense : License
		{
			private string licenseKey;

			public KeyLicense(string licenseKey)
			{
				this.licenseKey = licenseKey;
			}

			public override string LicenseKey
			{
				get { return licenseKey; }
			}

			/// <summary>
			/// Holds nothing to release.
			/// </summary>
			public override void Dispose()
			{
			}
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return ProcessLicense(context, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
		}

		/// <summary>
		/// Reads the licence: from key when reactivating, else from licenseData, else from the
		/// licence file beside the type's assembly. It must carry a signature that KeyVerifier
		/// accepts over a record that ISignatureProvider reads, dated so that today lies between
		/// its issue and expiry days. A licence that passes is returned; after a deactivation
		/// LicenseActivator.ResultText holds the deactivation token, and for getValidationData
		/// LicenseValidator.ValidationData holds the signed record. A licence that fails gives
		/// null for reactivate, validate and getValidationData, which report by the result, and
		/// otherwise a LicenseException where exceptions are allowed. reservedFlag, reservedText
		/// and reservedOption are not read.
		/// </summary>
		internal License ProcessLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool reservedFlag, bool deactivate, bool reactivate, string key, string reservedText, byte[] licenseData, bool reservedOption, bool validate, bool getValidationData)
		{
			lock (StateLock)
			{
				IsChecked = true;
				try
				{
					string licenseFile = LicenseFilePath(type);
					byte[] data = reactivate ? Convert.FromBase64String(key) : licenseData ?? (File.Exists(licenseFile) ? File.ReadAllBytes(licenseFile) : null);
					if (data != null && new KeyVerifier().Verify(data))
					{
						RawData = data;
						IsLoaded = true;
						// The signed record follows the length-prefixed signature.
						int signatureLength = BitConverter.ToInt32(data, 0);
						byte[] signedRecord = new byte[data.Length - 4 - signatureLength];
						Array.Copy(data, 4 + signatureLength, signedRecord, 0, signedRecord.Length);
						ISignatureProvider record = new ISignatureProvider();
						bool isReadable = record.Decrypt(Convert.ToBase64String(signedRecord), CipherKey, CipherIV);
						IsExpired = DateTime.Today < record.IssueDate || DateTime.Today > record.ExpiryDate;
						if (isReadable && !IsExpired)
						{
							IsValidated = true;
							OwnerName = record.CustomerName;
							if (getValidationData)
								LicenseVerification.LicenseValidator.ValidationData = signedRecord;
							if (deactivate)
								LicenseActivation.LicenseActivator.ResultText = DecryptString(key + record.CustomerName);
							License license = new KeyLicense(Convert.ToBase64String(signedRecord));
							IsRegistered = !deactivate;
							CurrentLicense = deactivate ? null : license;
							return license;
						}
					}
				}
				catch (Exception ex)
				{
					ErrorMessage = ex.Message;
				}
				HasError = true;
				if (allowExceptions && !(reactivate || validate || getValidationData))
					throw new LicenseException(type);
				return null;
			}
		}

		/// <summary>
		/// The licence file beside the assembly of type.
		/// </summary>
		internal static string LicenseFilePath(Type type)
		{
			return Path.Combine(Path.GetDirectoryName(type.Assembly.Location), LicenseFieldKeys.FileNameKey);
		}

		internal static void ShowMessage(string message)
		{
			MessageBox.Show(message);
		}
	}
}
