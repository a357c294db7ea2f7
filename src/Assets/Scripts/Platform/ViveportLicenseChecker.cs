/*
 * Receives Viveport licence-check results: on success it logs the licence details and runs the
 * current platform's CheckEntitlement, and on failure it only logs the error code and message.
 */
namespace Assets.Scripts.Platform
{
    using static Viveport.Api;
    using Viveport.Core;

    internal class ViveportLicenseChecker : LicenseChecker
    {
        public override void OnSuccess(long issueTime, long expirationTime, int latestVersion, bool updateRequired)
        {
            Logger.Log("ViveLicenseChecker issueTime: " + issueTime);
            Logger.Log("ViveLicenseChecker expirationTime: " + expirationTime);
            Logger.Log("ViveLicenseChecker latestVersion: " + latestVersion);
            Logger.Log("ViveLicenseChecker updateRequired: " + updateRequired);
            // Entitlement is re-checked through GameControl's platform, so the outcome depends on
            // that platform's CheckEntitlement override.
            GameControl.Instance.Platform.CheckEntitlement();
        }

        public override void OnFailure(int errorCode, string errorMessage)
        {
            Logger.Log("ViveLicenseChecker errorCode: " + errorCode);
            Logger.Log("ViveLicenseChecker errorMessage: " + errorMessage);
        }
    }
}
