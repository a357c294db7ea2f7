/*
 * Backs the option buttons. It builds localized tooltips, decides which options are available, and
 * reads and writes each option's value through GameControl, the lobby manager and the sound
 * manager. Reading Music or VoIP also reapplies the stored setting, because both getters pass
 * through the toggle helpers.
 */
using I2.Loc;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.UI.Pages.Dialogs;
using Assets.Scripts.UI;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class ButtonUtils
    {
        private static string GetLocalizedString(Option type)
        {
            // Keys are "Options/" plus the enum name, so Option.Music gives "Options/Music".
            return ScriptLocalization.Get("Options/" + type);
        }

        private static string GetLocalizedString(bool value)
        {
            return ScriptLocalization.Get("Options/" + (value ? "Enabled" : "Disabled"));
        }

        private static string GetLocalizedString(string addOn)
        {
            return ScriptLocalization.Get("Options/" + addOn);
        }

        public static string GetTooltip(Option type, bool enabled)
        {
            var name = GetLocalizedString(type);

            switch (type)
            {
                case Option.Music:
                case Option.VoIP:
                    // Music and VoIP show their name above Enabled or Disabled. Any option outside
                    // these cases and Grip has no tooltip.
                    return string.Format("{0}:\n{1}", name, GetLocalizedString(enabled));

                case Option.Grip:
                    // For Grip, true shows Barrel and false shows Tripod.
                    var grip = enabled ? WandGrip.Barrel : WandGrip.Tripod;
                    return string.Format(
                        "{0}:\n{1}",
                        name,
                        GetLocalizedString(grip.ToString()));
            }

            return string.Empty;
        }

        public static bool GetShouldOptionBeEnabled(Option type)
        {
            switch (type)
            {
                case Option.Music:
                    return true;
                case Option.VoIP:
                    // VoIP is offered only when the platform implements IPlatformVoip.
                    return GameControl.Instance.Platform is IPlatformVoip;
                case Option.Grip:
                    // Grip is offered only when hand aiming is among the aim input flags.
                    return GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand);
                case Option.Quit:
                    return GameControl.Instance.Platform.LaunchType == LaunchType.Coordinated;
                case Option.Ready:
                    // Ready is offered only during pre-match with a full game.
                    return (PunSingleton<LobbyManager>.Instance.IsPreMatchActive
                        && PlayerManager.Instance.IsGameFull);
            }

            return false;
        }

        public static bool GetOptionValue(Option type)
        {
            switch (type)
            {
                case Option.Music:
                    // Routing through ToggleMusic reapplies the current setting to the sound
                    // manager and GameControl before returning it.
                    return ToggleMusic(GameControl.Instance.MusicEnabled);
                case Option.VoIP:
                    return ToggleVoIP(GameControl.Instance.GetVoipEnabled());
                case Option.Grip:
                    return GameControl.Instance.GetWandGrip() == WandGrip.Wand;
                case Option.Ready:
                    var lobbyManager = PunSingleton<LobbyManager>.Instance;
                    return lobbyManager != null && lobbyManager.IsReady;
            }
            return false;
        }

        public static void SetOptionValue(Option type, bool enabled)
        {
            switch (type)
            {
                case Option.Music:
                    ToggleMusic(enabled);
                    break;
                case Option.VoIP:
                    ToggleVoIP(enabled);
                    break;
                case Option.Grip:
                    // Requesting true toggles only when the grip is not already Wand. Requesting
                    // false always toggles, whatever the current grip.
                    if (GameControl.Instance.GetWandGrip() != WandGrip.Wand || !enabled)
                    {
                        GameControl.Instance.ToggleWandGrip();
                    }
                    break;
                case Option.Ready:
                    // Ready ignores enabled and flips the current state.
                    PunSingleton<LobbyManager>.Instance.ToggleReady();
                    break;
            }
        }

        private static bool ToggleMusic(bool enabled)
        {
            var soundManager = PunSingleton<SoundManager>.Instance;
            // If the sound manager is absent, only GameControl records the setting.
            if (soundManager != null) soundManager.SetOptionalMusicEnabled(enabled);
            GameControl.Instance.ToggleMusic(enabled);
            return enabled;
        }

        private static bool ToggleVoIP(bool enabled)
        {
            GameControl.Instance.SetVoipEnabled(enabled);
            return enabled;
        }
    }
}
