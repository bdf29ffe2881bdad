/*
 * Validates raw license bytes and extracts validation data through the same locked provider call
 * the activator uses; only the flags and the byte array differ. ValidateLicense treats a non-null
 * provider result as valid. GetValidationData clears the static ValidationData, runs the provider
 * and returns whatever the field then holds, which is an empty array if nothing filled it.
 * ComputeMd5Hash hashes the UTF-16 bytes of an embedded string.
 */
using System;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
namespace LicenseVerification
{
    internal class LicenseValidator
    {
        /// <summary>
        /// Shared static buffer filled during GetValidationData; it is reset to an empty array,
        /// never null, before each run.
        /// </summary>
        internal static byte[] ValidationData;
        public static bool ValidateLicense(byte[] licenseData)
        {
            Monitor.Enter(Licensing.LicenseKeyProvider.SyncRoot);
            try
            {
                // Passes licenseData with the second-to-last flag set. A null result means
                // validation failed.
                if (new Licensing.LicenseKeyProvider().ProcessLicense(null, Type.GetTypeFromHandle(ReflectionHelpers.HandleResolver.ResolveTypeHandle(33554501)), null, true, false, false, false, "", "", licenseData, false, true, false) != null)
                    return true;
                return false;
            }
            finally
            {
                Monitor.Exit(Licensing.LicenseKeyProvider.SyncRoot);
            }
        }
        public static byte[] GetValidationData(byte[] licenseData)
        {
            // The reset happens before the lock is taken, so it lies outside the serialized
            // section.
            ValidationData = new byte[0];
            Monitor.Enter(Licensing.LicenseKeyProvider.SyncRoot);
            try
            {
                // This call's result is ignored; the output is read from ValidationData instead.
                new Licensing.LicenseKeyProvider().ProcessLicense(null, Type.GetTypeFromHandle(ReflectionHelpers.HandleResolver.ResolveTypeHandle(33554501)), null, true, false, false, false, "", "", licenseData, false, false, true);
            }
            finally
            {
                Monitor.Exit(Licensing.LicenseKeyProvider.SyncRoot);
            }
            return ValidationData;
        }
        public static byte[] ComputeMd5Hash()
        {
            System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Unicode is little-endian UTF-16, so each character contributes two bytes,
            // and the result is always the 16-byte MD5 digest.
            return md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(Assets.Loading.ResourceLoader.ReadEmbeddedString(15974)));
        }
        public LicenseValidator() => Bootstrap.RuntimeInitializer.Initialize();
        static LicenseValidator()
        {
            Bootstrap.RuntimeInitializer.Initialize();
            // Initialize runs first; then ValidationData starts as an empty array rather than
            // null.
            ValidationData = new byte[0];
        }
    }
}
