/*
 * Two internal enums describe where a license is kept and the state a license check ended in. Both
 * are numbered from 0, so their default values are Inbuilt and NotChecked.
 */
namespace IntelliLock.Licensing
{
    enum LicenseLocation
    {
        Inbuilt = 0,
        ExternalAssembly = 1,
        HDD = 2
    }

    enum LicenseStatus
    {
        NotChecked = 0,
        Licensed = 1,
        EvaluationMode = 2,
        EvaluationExpired = 3,
        LicenseFileNotFound = 4,
        HardwareNotMatched = 5,
        InvalidSignature = 6,
        ServerValidationFailed = 7,
        /// <summary>
        /// Deactivated and Reactivated are the statuses that the activator's deactivate and
        /// reactivate paths raise, update and store.
        /// </summary>
        Deactivated = 8,
        Reactivated = 9,
        FloatingLicenseUserExceeded = 10,
        FloatingLicenseServerError = 11
    }
}
