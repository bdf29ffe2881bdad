/*
 * Runs license deactivation and reactivation through a shared license provider, then pushes the
 * resulting status to the current license singleton. The Deny methods only show an embedded
 * message and return false. Every provider call runs while holding the provider's SyncRoot lock,
 * which a finally block releases even if processing throws. On success, each path raises the
 * status as an event, then updates it, then stores it.
 */
using System;
using System.Threading;
using System.Security.Cryptography;
namespace LicenseActivation
{
    internal class LicenseActivator
    {
        /// <summary>
        /// Static text returned by both deactivation methods. The static constructor and each
        /// deactivation call reset it to empty before the provider runs.
        /// </summary>
        internal static String ResultText;
        public static bool DenyLicense()
        {
            // Reads the message from embedded resources, shows it and reports refusal with false.
            // No license state is changed.
            Licensing.LicenseKeyProvider.ShowMessage(Assets.Loading.ResourceLoader.ReadEmbeddedString(15710));
            return false;
        }
        public static bool DenyUnlicensed()
        {
            Licensing.LicenseKeyProvider.ShowMessage(Assets.Loading.ResourceLoader.ReadEmbeddedString(15842));
            return false;
        }
        public static String DeactivateLicense()
        {
            // Taking SyncRoot serializes this call with every other provider call in this class
            // and in the validator, which use the same lock object.
            Monitor.Enter(Licensing.LicenseKeyProvider.SyncRoot);
            try
            {
                ResultText = "";
                // Runs the provider with an empty key string. The return value is not checked, so
                // the Deactivated status is published whatever the provider returns.
                new Licensing.LicenseKeyProvider().ProcessLicense(null, Type.GetTypeFromHandle(ReflectionHelpers.HandleResolver.ResolveTypeHandle(33554501)), null, true, false, true, false, "", "", null, false, false, false);
                // The status change is announced first, then updated and stored, all through the
                // same GetInstance singleton.
                LicenseHost.CurrentLicense.GetInstance().RaiseLicenseStatusChanged(IntelliLock.Licensing.LicenseStatus.Deactivated);
                LicenseHost.CurrentLicense.GetInstance().UpdateLicenseStatus(IntelliLock.Licensing.LicenseStatus.Deactivated);
                LicenseHost.CurrentLicense.GetInstance().StoreLicenseStatus(IntelliLock.Licensing.LicenseStatus.Deactivated);
                // Returns whatever ResultText holds after the provider call, or the empty string
                // set above if nothing changed it.
                return ResultText;
            }
            finally
            {
                Monitor.Exit(Licensing.LicenseKeyProvider.SyncRoot);
            }
        }
        public static String DeactivateWithOptions(bool option1, bool option2, bool option3, bool option4, bool option5, bool option6)
        {
            Monitor.Enter(Licensing.LicenseKeyProvider.SyncRoot);
            try
            {
                ResultText = "";
                // Same call as DeactivateLicense, except the key string is computed by
                // ComputeLicenseKey from the six option flags.
                new Licensing.LicenseKeyProvider().ProcessLicense(null, Type.GetTypeFromHandle(ReflectionHelpers.HandleResolver.ResolveTypeHandle(33554501)), null, true, false, true, false, Licensing.LicenseKeyProvider.ComputeLicenseKey(option1, option2, option3, option4, option5, option6), "", null, false, false, false);
                LicenseHost.CurrentLicense.GetInstance().RaiseLicenseStatusChanged(IntelliLock.Licensing.LicenseStatus.Deactivated);
                LicenseHost.CurrentLicense.GetInstance().UpdateLicenseStatus(IntelliLock.Licensing.LicenseStatus.Deactivated);
                LicenseHost.CurrentLicense.GetInstance().StoreLicenseStatus(IntelliLock.Licensing.LicenseStatus.Deactivated);
                return ResultText;
            }
            finally
            {
                Monitor.Exit(Licensing.LicenseKeyProvider.SyncRoot);
            }
        }
        public static bool Reactivate(String licenseKey)
        {
            Monitor.Enter(Licensing.LicenseKeyProvider.SyncRoot);
            try
            {
                // Passes the caller's key with a different pair of flags from deactivation. A
                // non-null provider result counts as success; on null, the method returns false
                // and publishes no status.
                if (new Licensing.LicenseKeyProvider().ProcessLicense(null, Type.GetTypeFromHandle(ReflectionHelpers.HandleResolver.ResolveTypeHandle(33554501)), null, true, false, false, true, licenseKey, "", null, false, false, false) != null)
                {
                    LicenseHost.CurrentLicense.GetInstance().RaiseLicenseStatusChanged(IntelliLock.Licensing.LicenseStatus.Reactivated);
                    LicenseHost.CurrentLicense.GetInstance().UpdateLicenseStatus(IntelliLock.Licensing.LicenseStatus.Reactivated);
                    LicenseHost.CurrentLicense.GetInstance().StoreLicenseStatus(IntelliLock.Licensing.LicenseStatus.Reactivated);
                    return true;
                }
                return false;
            }
            finally
            {
                Monitor.Exit(Licensing.LicenseKeyProvider.SyncRoot);
            }
        }
        /// <summary>
        /// Each instance construction calls Initialize, in addition to the call the static
        /// constructor makes.
        /// </summary>
        public LicenseActivator() => Bootstrap.RuntimeInitializer.Initialize();
        static LicenseActivator()
        {
            // Initialize runs before ResultText is assigned and before any static member of the
            // class is first used.
            Bootstrap.RuntimeInitializer.Initialize();
            ResultText = "";
        }
    }
}
