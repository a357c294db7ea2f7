/*
 * Radial entry for one game setting, chosen by m_option. Start loads a localized tooltip and a
 * "(Locked)" alt, then sets the initial state of the entry from GameControl. Interact flips that
 * setting, and the toggle helpers rewrite the tooltip with the new state and swap between two icon
 * images. The Menu entry starts with interaction and look locked and takes the wand UI's
 * highlighted slot while looked at. The Grip entry is shown only when aim input has the Hand flag,
 * checked in OnEnable and in Start.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.SpellSelection
{
    public class RadialElement_Option : RadialElement
    {
        [Header("Option")]
        public Option m_option;

        private Image[] m_icons = null;
        private bool m_rematchPending = false;
        private Collider m_collider = null;

        private void OnEnable()
        {
            // Returns early while no SceneControl instance exists.
            if (PunSingleton<SceneControl>.Instance == null)
            {
                return;
            }

            if (m_option == Option.Grip)
            {
                // Checked on each enable, so a change to aim input takes effect when the menu is
                // shown again.
                SetElementActive(GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand));
            }
        }

        protected override void Start()
        {
            base.Start();
            // The key comes from the enum name, so Option.Music looks up "Options/Music".
            SetTooltip(ScriptLocalization.Get(string.Format("Options/{0}", m_option.ToString())));
            // Built from m_tooltip, so it must follow the line above; if that call stored nothing,
            // the alt text is just " (Locked)".
            SetTooltip(m_tooltip + " (Locked)", true);

            switch (m_option)
            {
                case Option.None:
                    SetElementActive(false);
                    break;
                case Option.Menu:
                    LockInteraction(true);
                    LockLook(true);
                    break;
                case Option.Options:
                    HUD.HUD.Instance.ToggleOptionsActive(false);
                    break;
                case Option.Music:
                    ToggleMusic(GameControl.Instance.MusicEnabled);
                    break;
                case Option.VoIP:
                    // VoIP is offered only when the platform implements IPlatformVoip; otherwise
                    // the entry is hidden.
                    if (GameControl.Instance.Platform is IPlatformVoip)
                    {
                        ToggleVoIP(GameControl.Instance.GetVoipEnabled());
                    }
                    else
                    {
                        SetElementActive(false);
                    }
                    break;
                case Option.Grip:
                    SetWandGrip(GameControl.Instance.GetWandGrip());
                    SetElementActive((GameControl.Instance.GetInputAim() & AimInput.Hand) != 0);
                    break;
            }
        }

        public override void Interact()
        {
            base.Interact();

            // base.Interact has already run, so only the option handling is skipped without a HUD.
            if (HUD.HUD.Instance == null) { return; }

            switch (m_option)
            {
                case Option.None:
                    break;
                case Option.Menu:
                    // Without a wand the HUD menu is closed; with one, this entry becomes the
                    // highlighted relic before the wand UI is toggled.
                    if (Wand == null)
                    {
                        HUD.HUD.Instance?.ToggleMenuActive(false);
                    }
                    else
                    {
                        Wand.UI.HighlightedRelic = this;
                        Wand.UI.ToggleUI(false, true, true, true);
                    }
                    break;
                case Option.Options:
                    HUD.HUD.Instance.ToggleOptionsActive(true);
                    break;
                case Option.Music:
                    ToggleMusic(!GameControl.Instance.MusicEnabled);
                    break;
                case Option.VoIP:
                    ToggleVoIP(!GameControl.Instance.GetVoipEnabled());
                    break;
                case Option.Grip:
                    ToggleWandGrip();
                    // Runs the look-exit path right away, clearing the tooltip and scaling the
                    // entry back down after a grip change.
                    LookExit();
                    break;
            }
        }

        public override void LookEnter()
        {
            if (m_option == Option.Menu && Wand != null)
            {
                Wand.UI.HighlightedRelic = this;
            }
            base.LookEnter();
        }

        public override void LookExit()
        {
            // Clears the highlight only if this entry still holds it, so another entry's highlight
            // is left alone.
            if (m_option == Option.Menu && (Wand?.UI.HighlightedRelic == this))
            {
                Wand.UI.HighlightedRelic = null;
                WriteTooltip(string.Empty);
            }
            base.LookExit();
        }

        private void ToggleMusic(bool enable)
        {
            if (PunSingleton<SoundManager>.Instance != null)
            {
                PunSingleton<SoundManager>.Instance.SetOptionalMusicEnabled(enable);
            }
            GameControl.Instance.ToggleMusic(enable);
            // When music is off, the second line shows the MusicToggle text rather than a Disabled
            // label.
            SetTooltip(string.Format("{0}:\n{1}", ScriptLocalization.Options.Music, (enable ? ScriptLocalization.Options.Enabled : ScriptLocalization.Options.MusicToggle)));
            ToggleIcons(enable);
        }

        private void ToggleWandGrip()
        {
            var wandGrip = GameControl.Instance.ToggleWandGrip();
            SetWandGrip(wandGrip);
        }

        private void SetWandGrip(WandGrip wandGrip)
        {
            SetTooltip(string.Format("{0}:\n{1}", ScriptLocalization.Get("Options/Aim"), ScriptLocalization.Get("Options/{0}".Form(wandGrip))));
            // Icon 0 stands for the Wand grip, icon 1 for any other grip.
            ToggleIcons(wandGrip == WandGrip.Wand);
        }

        private void ToggleVoIP(bool enable)
        {
            GameControl.Instance.SetVoipEnabled(enable);
            SetTooltip(string.Format("{0}:\n{1}", ScriptLocalization.Options.VoIP, (enable ? ScriptLocalization.Options.Enabled : ScriptLocalization.Options.Disabled)));
            ToggleIcons(enable);
        }

        private void ToggleIcons(bool enable)
        {
            // The icons are fetched lazily from the child named "icon" under m_radialParent, so
            // m_radialParent must be set by the first call.
            if (m_icons == null || m_icons.Length == 0)
            {
                m_icons = m_radialParent.RetrieveChild("icon").GetComponentsInChildren<Image>();
            }

            for (int i = 0; i < m_icons.Length; i++)
            {
                // Only index 0 is shown when enable is true and only index 1 when it is false; for
                // example, with two images and enable false, image 0 is hidden and image 1 is
                // shown. Any further images stay hidden.
                m_icons[i].gameObject.SetActive(i == (enable ? 0 : 1));
            }
        }
    }
}
