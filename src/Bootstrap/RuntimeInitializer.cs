using System.Runtime.CompilerServices;

namespace Bootstrap
{
    /// <summary>
    /// Readies the licensing state that the licence operations lock on.
    /// </summary>
    internal static class RuntimeInitializer
    {
        /// <summary>
        /// Runs LicenseKeyProvider's static constructor if it has not run yet, so SyncRoot exists
        /// before any caller enters it.
        /// </summary>
        internal static void Initialize()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Licensing.LicenseKeyProvider).TypeHandle);
        }
    }
}
