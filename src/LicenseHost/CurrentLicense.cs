using System;
using System.IO;
using IntelliLock.Licensing;

namespace LicenseHost
{
    /// <summary>
    /// The one holder of the licence status. LicenseActivator raises, updates and stores each
    /// change of status, in that order.
    /// </summary>
    internal class CurrentLicense
    {
        private static CurrentLicense instance = new CurrentLicense();

        /// <summary>
        /// The status as last updated; NotChecked until then.
        /// </summary>
        internal LicenseStatus Status;

        internal event Action<LicenseStatus> LicenseStatusChanged;

        internal static CurrentLicense GetInstance()
        {
            return instance;
        }

        internal void RaiseLicenseStatusChanged(LicenseStatus status)
        {
            if (LicenseStatusChanged != null)
                LicenseStatusChanged(status);
        }

        internal void UpdateLicenseStatus(LicenseStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Writes the status by name to a file beside the licence file.
        /// </summary>
        internal void StoreLicenseStatus(LicenseStatus status)
        {
            File.WriteAllText(Licensing.LicenseKeyProvider.LicenseFilePath(typeof(CurrentLicense)) + ".status", status.ToString());
        }
    }
}
