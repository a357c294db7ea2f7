/*
 * An options-menu button whose behaviour depends on m_btnOptionsType. It toggles one setting held
 * by GameControl and shows the new value as a tooltip. ShouldBeEnabled decides, per type and
 * platform, whether the button exists at all. Start deactivates it when it should not, and
 * otherwise shows the current setting. Interact flips the setting and refreshes the tooltip
 * through the private Toggle methods. Most tooltips are I2 terms under Options/; the language
 * tooltip is raw text and the control scheme uses HUD/Controls terms.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(InteractableButton))]
    public class BtnOptions : MonoBehaviour
    {
        /// <summary>
        /// Plain text target, used only for the language name.
        /// </summary>
        [SerializeField] private TMP_Text m_toolTip;
        /// <summary>
        /// Localize component whose term is swapped for the other option types. When either tooltip
        /// reference is missing, that tooltip is left unchanged.
        /// </summary>
        [SerializeField] private Localize m_toolTipLocalize;
        [Header("Options")]
        public BtnOptionsTypes m_btnOptionsType;
        private AimInput m_aimInput;

        public bool ShouldBeEnabled
        {
            get
            {
                switch (m_btnOptionsType)
                {
                    case BtnOptionsTypes.Sfx:
                        return true;
                    // Aim buttons never show, because Start deactivates them.
                    case BtnOptionsTypes.Aim:
                        return false;
                    case BtnOptionsTypes.Hand:
                    case BtnOptionsTypes.Grip:
                        // Hand and Grip exist only when the platform type carries the PC target
                        // flag.
                        return GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC);
                    case BtnOptionsTypes.Language:
                        // Hidden when the platform offers no languages to cycle through.
                        return GameControl.Instance.Platform.GetAvailableLanguages().Count != 0;
                    case BtnOptionsTypes.PositionalTrackingOpponent:
                        // Shown only where the platform does not allow position tracking.
                        return !GameControl.Instance.Platform.AllowsPositionTracking;
                    case BtnOptionsTypes.Voip:
                        // Shown only when the platform implements IPlatformVoip.
                        return GameControl.Instance.Platform is IPlatformVoip;
                    case BtnOptionsTypes.ControlScheme:
                        // Daydream always shows it. GearVr shows it only when a left or right
                        // tracked remote is connected at the moment this is read. Every other
                        // platform hides it.
                        return GameControl.Instance.Platform.Type == PlatformType.Daydream || (GameControl.Instance.Platform.Type == PlatformType.GearVr && (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) || OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote)));
                    default:
                        return false;
                }
            }
        }

        private void Start()
        {

            // Start runs once, so visibility is fixed by the platform state at that time.
            if (!ShouldBeEnabled)
            {
                gameObject.SetActive(false);
                return;
            }
            // Syncs the tooltip with the stored setting. Sfx, PositionalTrackingOpponent, Voip and
            // ControlScheme reuse the toggle methods, which also write the current value back to
            // GameControl.
            switch (m_btnOptionsType)
            {
                case BtnOptionsTypes.Sfx:
                    ToggleMusic(GameControl.Instance.MusicEnabled);
                    break;
                case BtnOptionsTypes.Hand:
                    SetTooltipTerm("Options/" + (GameControl.Instance.GetInputAim() == AimInput.LHand ? "Left" : "Right"));
                    break;
                case BtnOptionsTypes.PositionalTrackingOpponent:
                    TogglePositionalTrackingOpponent(GameControl.Instance.PositionalTrackingOpponentEnabled);
                    break;
                case BtnOptionsTypes.Grip:
                    SetTooltipTerm("Options/" + GameControl.Instance.GetWandGrip().ToString());
                    break;
                case BtnOptionsTypes.Voip:
                    ToggleVoIP(GameControl.Instance.GetVoipEnabled());
                    break;
                case BtnOptionsTypes.Language:
                    ToggleLanguage(LocalizationManager.CurrentLanguage);
                    break;
                case BtnOptionsTypes.ControlScheme:
                    ToggleControlScheme(GameControl.Instance.ControlScheme);
                    break;
            }
        }

        /// <summary>
        /// Each press flips the current value. For example, a ControlScheme of Point becomes Swipe
        /// and any other scheme becomes Point, while Language asks GameControl for the next
        /// language.
        /// </summary>
        public void Interact()
        {
            switch (m_btnOptionsType)
            {
                case BtnOptionsTypes.Sfx:
                    ToggleMusic(!GameControl.Instance.MusicEnabled);
                    break;
                case BtnOptionsTypes.Aim:
                    ToggleInput();
                    break;
                case BtnOptionsTypes.Hand:
                    TogglePrimaryHand();
                    break;
                case BtnOptionsTypes.PositionalTrackingOpponent:
                    TogglePositionalTrackingOpponent(!GameControl.Instance.PositionalTrackingOpponentEnabled);
                    break;
                case BtnOptionsTypes.Grip:
                    ToggleWandGrip();
                    break;
                case BtnOptionsTypes.Voip:
                    ToggleVoIP(!GameControl.Instance.GetVoipEnabled());
                    break;
                case BtnOptionsTypes.Language:
                    ToggleLanguage(GameControl.Instance.GetNextLanguage(true));
                    break;
                case BtnOptionsTypes.ControlScheme:
                    ToggleControlScheme(GameControl.Instance.ControlScheme == WandInput.Point ? WandInput.Swipe : WandInput.Point);
                    break;
            }
        }

        /// <summary>
        /// Shows the language string as it is, without localization.
        /// </summary>
        private void ToggleLanguage(string language)
        {
            if (m_toolTip == null)
            {
                return;
            }
            m_toolTip.text = language;
        }

        private void SetTooltipTerm(string newTerm)
        {
            if (m_toolTipLocalize == null)
            {
                return;
            }
            m_toolTipLocalize.SetTerm(newTerm);
        }

        /// <summary>
        /// Toggles the grip in GameControl and clears the workshop player's interact object. It
        /// then shows the returned grip as an Options/ term named after the grip value.
        /// </summary>
        private void ToggleWandGrip()
        {
            WandGrip grip = GameControl.Instance.ToggleWandGrip();
            PlayerControl.InstanceInWorkshop.NullInteractObject();
            SetTooltipTerm(string.Format("Options/{0}", grip));
        }
        private void TogglePrimaryHand()
        {
            GameControl.Instance.TogglePrimaryHand();
            // Reads the aim back after toggling, so LHand shows Options/Left and any other value
            // shows Options/Right.
            SetTooltipTerm(string.Format("Options/{0}", GameControl.Instance.GetInputAim() == AimInput.LHand ? "Left" : "Right"));
        }

        private void ToggleMusic(bool enable)
        {
            // SoundManager may be absent; GameControl is updated regardless.
            if (PunSingleton<SoundManager>.Instance != null)
            {
                PunSingleton<SoundManager>.Instance.SetOptionalMusicEnabled(enable);
            }
            GameControl.Instance.ToggleMusic(enable);
            // Disabled music shows the Options/LastMinute term.
            SetTooltipTerm(string.Format("Options/{0}", enable ? "Enabled" : "LastMinute"));
        }

        private void ToggleInputText()
        {
            // Strips a leading L or R from the aim name, so both LHand and RHand give
            // Options/Hand, while Head stays Options/Head.
            SetTooltipTerm(string.Format("Options/{0}", GameControl.Instance.GetInputAim().ToString().TrimStart(new char[] { 'L', 'R' })));
        }

        private void ToggleInput()
        {
            SetTooltipTerm(string.Format("Options/{0}", m_aimInput.ToString()));
        }

        private void ToggleVoIP(bool enable)
        {
            GameControl.Instance.SetVoipEnabled(enable);
            SetTooltipTerm(string.Format("Options/{0}", enable ? "Enabled" : "Disabled"));
        }

        private void TogglePositionalTrackingOpponent(bool enable)
        {
            GameControl.Instance.TogglePositionalTrackingOpponent(enable);
            SetTooltipTerm(string.Format("Options/{0}", enable ? "Enabled" : "Disabled"));
        }

        private void ToggleControlScheme(WandInput scheme)
        {
            GameControl.Instance.ToggleControlScheme(scheme);
            // Scheme labels use the HUD/Controls group; for example, Swipe gives
            // HUD/Controls/Swipe.
            SetTooltipTerm(string.Format("HUD/Controls/{0}", scheme));
        }
    }
}
