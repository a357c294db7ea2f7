/*
 * Vive platform: it chooses wand or gamepad input from the connected Vive devices, drives wand
 * haptics, opens the in-game menu on the system button, can replace the OpenVR compositor skybox
 * with a texture, and forwards rating changes to GameControl. Sign-in relies on
 * m_isUserAllowedToPlay, m_userNamePrefix, AccountID and EncryptionID being set beforehand by a
 * subclass's CheckEntitlement, such as SteamPlatform's. CanGetLoggedInUser then reports the
 * account and sets HasInitialized.
 */
namespace Assets.Scripts.Platform
{
    using InControl;
    using UnityEngine;
    using Network;

    using Valve.VR;
    using Assets.Scripts.Enums;
    using Assets.Scripts.WandsInput;
    using Assets.Scripts.UI.HUD;
    using Assets.Scripts.WandsInput.Haptics;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.PlayFab;

    using HTC.UnityPlugin.Vive;
    using UnityEngine.VR;

    public class VivePlatform : Platform
    {
        /// <summary>
        /// Texture that SetOverride shows in place of the compositor skybox; if none is assigned,
        /// SetOverride does nothing.
        /// </summary>
        [SerializeField]
        private Texture m_overrideTexture;

        protected string m_userNamePrefix;
        protected bool m_isUserAllowedToPlay;
        protected bool m_hasInitialized;

        public override string SignInErrorMessage => "Sign-in fail Vive";
        public override bool AllowsPositionTracking => true;
        public override PlatformType Type { get { return PlatformType.Viveport; } }
        public override LaunchType LaunchType { get { return this.m_launchType; } }
        public override CloudRegionCode[] AvailableRegions { get { return new[] { CloudRegionCode.us }; } }
        public override bool HasInitialized { get { return m_hasInitialized; } }
        public IPlatformInput InputController => this.m_inputController;

        private IPlatformInput m_inputController;
        private IPlatformHaptics m_viveHaptics;
        private LaunchType m_launchType = LaunchType.Normal;

        public override bool CanGetLoggedInUser(bool forcePush = false)
        {
            // forcePush is ignored; the result depends only on the entitlement flag.
            if (m_isUserAllowedToPlay)
            {
                m_hasInitialized = true;
                PlayerProperty.SetPlayerProperty("ID", EncryptionID);
                // Reports the prefixed account name and EncryptionID to GameControl along with a
                // new PlayFabManager.
                GameControl.Instance.AccountIDFetchComplete(new PlayFabManager(), m_userNamePrefix + AccountID, EncryptionID, true);
                return true;
            }

            m_hasInitialized = false;
            return false;
        }

        public override IPlatformInput CreateInputController()
        {
            if (VivePose.IsConnected(HandRole.LeftHand) || VivePose.IsConnected(HandRole.RightHand))
            {
                bool leftRightHanded = WandsSave.GetBoolPref("P1", true);
                HandRole hand = leftRightHanded ? HandRole.RightHand : HandRole.LeftHand;

                // If the preferred hand is missing, the stored "P1" preference is flipped and the
                // other hand is used: a true preference with no right wand stores false and picks
                // LeftHand.
                if (!VivePose.IsConnected(hand))
                {
                	WandsSave.SetPlayerPref("P1", hand != HandRole.RightHand);
                	hand = leftRightHanded ? HandRole.LeftHand : HandRole.RightHand;
                }

                // A null model gives null, and a lifted comparison with null is false; otherwise
                // "Rift" must be found at an index above zero to choose touch-style input, and -1
                // (not found) picks stick input.
                int? riftHmd = VRDevice.model?.IndexOf("Rift");
                if (riftHmd > 0)
                {
                    m_inputController = new ViveTouchInput(hand);
                }
                else
                {
                    m_inputController = new ViveStickInput(hand);
                }

                CreateViveHapticsController();
            }
            else
            {
                // The manager is added only once, and dontDestroyOnLoad keeps it alive across
                // scene loads.
                if (this.gameObject.GetComponent<InControlManager>() == null)
                {
                    this.gameObject.AddComponent<InControlManager>().dontDestroyOnLoad = true;
                }

                m_inputController = new ViveGamepadInput();
            }

            return m_inputController;
        }

        private void CreateViveHapticsController()
        {
            m_viveHaptics = new WandsInput.Haptics.ViveHapticsController();
            m_viveHaptics.InitializeHaptics(this);
        }

        /// <summary>
        /// Does nothing until CreateInputController has found a wand, or when the data is null.
        /// </summary>
        public override void TriggerHaptics(HapticsData hapticsData, bool overrideCurrent = true)
        {
            if(m_viveHaptics == null)
            {
                return;
            }

            if (hapticsData == null)
            {
                return;
            }

            m_viveHaptics.StartHaptics(hapticsData, overrideCurrent);
        }

        public override void CancelHaptics()
        {
            if (m_viveHaptics == null)
            {
                return;
            }

            m_viveHaptics.CancelHaptics();
        }

        public override void OnSystemMenuPress(bool inWorkshop, bool applicationPaused)
        {
            if(inWorkshop)
            {
                return;
            }

            // Ignored while a LobbyManager exists or when no HUD exists yet.
            if (LobbyManager.Instance != null || HUD.Instance == null)
            {
                return;
            }

            // While the end menu is showing, the HUD is only repositioned; otherwise, unless the
            // application is paused, the notification is dismissed and the menu is toggled.
            if (HUD.Instance.IsEndMenuActive)
            {
                HUD.Instance.UpdatePosition();
            }
            else if(!applicationPaused)
            {
                HUD.Instance.DisableNotification(true);
                HUD.Instance.ToggleMenuActive(true);
            }
        }

        protected void SetOverride()
        {
            if (m_overrideTexture == null)
            {
                return;
            }

            CVRCompositor compositor = OpenVR.Compositor;
            if (compositor == null)
            {
                return;
            }
            
            // All six entries point at the same native texture, typed as DirectX with automatic
            // colour space.
            Texture_t[] textures = new Texture_t[6];
            for (int i = 0; i < 6; ++i)
            {
                textures[i].handle = m_overrideTexture != null ? m_overrideTexture.GetNativeTexturePtr() : System.IntPtr.Zero;
                textures[i].eType = ETextureType.DirectX;
                textures[i].eColorSpace = EColorSpace.Auto;
            }

            compositor.SetSkyboxOverride(textures);
        }

        protected void ClearOverride()
        {
            CVRCompositor compositor = OpenVR.Compositor;
            if (compositor == null)
            {
                return;
            }

            compositor.ClearSkyboxOverride();
        }

        public override void UpdateRating(int newRating)
        {
            GameControl.Instance.UpdateELO(newRating, true);
        }

        public override void InitializeCore()
        {
            // Only activates the object; subclasses such as SteamPlatform add their own setup on
            // top.
            gameObject.SetActive(true);
        }
    }
}
