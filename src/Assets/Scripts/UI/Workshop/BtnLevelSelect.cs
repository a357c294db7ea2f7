/*
 * A level button in the mirror menu. It hides itself unless NetworkMain lists its arena as
 * playable, labels itself, previews the level on look and asks the mirror to load it on press. A
 * successful load locks all interactables and closes the menu; a failed one unlocks them.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
namespace Assets.Scripts.UI.Workshop
{
    public class BtnLevelSelect : InteractableText
    {
        public Arena m_level;

        private void Start()
        {
            if(!PunSingleton<NetworkMain>.Instance.GetPlayableArenas().Contains(m_level))
            {
                gameObject.SetActive(false);
                return;
            }
            switch (m_level)
            {
                // Reached only when None is in the playable list; the slot is then blanked, hidden
                // and locked.
                case Arena.None:
                    m_textComponent.text = string.Empty;
                    gameObject.SetActive(false);
                    LockInteraction(true);
                    LockLook(true);
                    break;
                case Arena.AspisPrison:
                case Arena.TempleOfOphidian:
                case Arena.TheCelestialHalls:
                case Arena.OrtusStation:
                case Arena.DeadMastersVale:
                    // These arenas use the localization term Levels/ followed by the arena name.
                    // Any other arena shows its enum name split at the capitals.
                    m_textComponent.text = I2.Loc.ScriptLocalization.Get("Levels/" + m_level.ToString());
                    break;
                default:
                    m_textComponent.text = UnityExtensions.SplitCamelCase(m_level.ToString());
                    break;
            }
        }

        public override void Interact()
        {
            base.Interact();
            if (MonoSingleton<Mirror>.Instance.LoadLevel((int)m_level))
            {
                Interactable.LockAllInteraction = true;
                Interactable.LockAllLook = true;
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.Close);
            }
            else
            {
                Interactable.LockAllInteraction = false;
                Interactable.LockAllLook = false;
            }
        }

        /// <summary>
        /// Does nothing while look is locked, so no preview happens then.
        /// </summary>
        public override void LookEnter()
        {
            if (LookLocked)
            {
                return;
            }
            base.LookEnter();
            // The preview uses the arena value plus one; for example, an arena with value 2
            // selects 3.
            MonoSingleton<Mirror>.Instance.SetLevelSelection((int)m_level + 1);
        }
    }
}
