using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Licensing
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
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
	}
}
