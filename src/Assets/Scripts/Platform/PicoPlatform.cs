/*
 * Supplies the Pico platform's fixed settings and handlers to the shared Platform base: a single
 * US cloud region, no position tracking and a normal launch. The user check reports no logged-in
 * user but marks the platform initialized. Rating changes go to GameControl, and the system menu
 * button either quits or drives the HUD. Input is chosen on each call from the saved control
 * scheme.
 */
namespace Assets.Scripts.Platform
{
    using Assets.Scripts.Enums;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.UI.HUD;
    using Assets.Scripts.WandsInput;
    using UnityEngine;

    /// <summary>
    /// The Pico build: an Android headset with a 3-DoF remote, as Daydream's. There is no Pico account sign-in,
    /// so GameControl signs in with the device-id account.
    /// </summary>
    public class PicoPlatform : Platform
    {
        private bool m_hasInitialized;

        public override PlatformType Type { get { return PlatformType.Pico; } }
        public override LaunchType LaunchType { get { return LaunchType.Normal; } }
        /// <summary>
        /// A new one-element array is returned on every read, so callers may change it without
        /// affecting later reads.
        /// </summary>
        public override CloudRegionCode[] AvailableRegions { get { return new[] { CloudRegionCode.us }; } }
        public override bool HasInitialized { get { return m_hasInitialized; } }
        public override string SignInErrorMessage { get { return "Sign-in fail Pico"; } }
        public override bool AllowsPositionTracking { get { return false; } }

        public override void InitializeCore()
        {
            gameObject.SetActive(true);
        }

        public override bool CanGetLoggedInUser(bool forcePush = false)
        {
            // Initialization is marked done before returning, so HasInitialized turns true after
            // the first call while the result stays false; forcePush plays no part.
            m_hasInitialized = true;
            return false;
        }

        public override void UpdateRating(int newRating)
        {
            GameControl.Instance.UpdateELO(newRating, true);
        }

        public override void OnSystemMenuPress(bool inWorkshop, bool applicationPaused)
        {
            // The application quits when in the workshop or when no SceneControl exists; the HUD
            // branches below are reached only otherwise.
            if (inWorkshop || SceneControl.Instance == null)
            {
                Application.Quit();
            }
            else if (HUD.Instance == null)
            {
                // Without a HUD the press does nothing.
                return;
            }
            else if (HUD.Instance.IsEndMenuActive)
            {
                // While the end menu shows, the press only repositions the HUD instead of opening
                // the menu.
                HUD.Instance.UpdatePosition();
            }
            else if (!applicationPaused)
            {
                // Only when not paused does the press dismiss the notification and open the menu;
                // a press while paused does nothing.
                HUD.Instance.DisableNotification(true);
                HUD.Instance.ToggleMenuActive(true);
            }
        }

        /// <returns>The remote's input: swipe by the saved control scheme (and on the EULA), else point.</returns>
        public override IPlatformInput CreateInputController()
        {
            // A new controller is created on each call, so a change to ControlScheme takes effect
            // the next time input is created.
            if (GameControl.Instance.ControlScheme == WandInput.Swipe || EulaController.Instance != null)
            {
                return new GoblinInputSwipe();
            }
            return new GoblinInputPoint();
        }
    }
}
