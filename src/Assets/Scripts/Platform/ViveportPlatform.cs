/*
 * Viveport version of the Vive platform. InitializeCore turns the object on, starts Viveport API
 * initialisation with InitializeViveport as its callback, and then calls SetOverride. A successful
 * initialisation leads to a license request. CheckEntitlement asks Viveport whether the user is
 * ready, and IsUserReadyViveport then sets or clears the play permission and the account and
 * encryption IDs. Disabling the component calls ClearOverride.
 */
using Assets.Scripts.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Platform
{
    public class ViveportPlatform : VivePlatform
    {
        public override PlatformType Type
        {
            get { return PlatformType.Viveport; }
        }

        public override void InitializeCore()
        {
            gameObject.SetActive(true);

            // Initialisation finishes asynchronously, so SetOverride runs before
            // InitializeViveport reports a result.
            Viveport.Api.Init(InitializeViveport, "<VIVEPORT_APP_ID>");
            SetOverride();
        }

        public override void CheckEntitlement()
        {
            Viveport.UserStats.IsReady(IsUserReadyViveport);
        }

        //////////////////////
        // Viveport Utility //
        //////////////////////

        private void InitializeViveport(int nResult)
        {
            // A result of 0 means success, and only then is the license check started. Any other
            // value is logged along with its code.
            if (nResult == 0)
            {
                Viveport.Api.GetLicense(new ViveportLicenseChecker(), "<VIVEPORT_APP_ID>", "<VIVEPORT_PUBLIC_KEY>");
                Viveport.Core.Logger.Log("Viveport initialize is successful");

            }
            else
            {
                Viveport.Core.Logger.Log("Viveport initialize error : " + nResult);
            }
        }

        private void IsUserReadyViveport(int nResult)
        {
            if (nResult == 0)
            {
                m_isUserAllowedToPlay = true;

                AccountID = Viveport.User.GetUserName();
                EncryptionID = Viveport.User.GetUserId();
                // This "V_" prefix is one of the prefixes that
                // WandsLeaderboards.RemovedUserNamePrefix strips from leaderboard display names.
                m_userNamePrefix = "V_";

                Viveport.Core.Logger.Log("IsUserReady is ready");
            }
            else
            {
                // On failure the IDs are set to null, so nothing from an earlier successful check
                // is kept.
                m_isUserAllowedToPlay = false;
                AccountID = null;
                EncryptionID = null;
                Viveport.Core.Logger.Log("IsUserReady error: " + nResult);
            }
        }

        ///////////
        // Utils //
        ///////////

        private void OnDisable()
        {
            ClearOverride();
        }
    }
}
