/*
 * A match-list entry in the mirror menu; choosing it switches to the listed match's cloud region
 * and joins its room. SetUserInfo fills the label and tooltip and hides the entry when there is no
 * host name. Interact starts the HoldUntilConnected coroutine. That coroutine freezes all
 * interaction, waits for the server change, applies the level, and joins the room once the mirror
 * accepts.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Workshop;
using Photon;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class BtnMatchSelect : InteractableText
    {
        [SerializeField] private TMP_Text m_toolTip;
        private CloudRegionCode m_region;
        private string m_level;
        private string m_roomName;

        public void SetUserInfo(string hostName, CloudRegionCode region, PlatformType platform, string level, string roomName, bool ranked)
        {
            // An empty host name marks an unused slot, which is hidden and locked for both
            // interaction and look.
            bool display = !string.IsNullOrEmpty(hostName);
            m_textComponent.text = hostName;
            m_region = region;
            m_level = level;
            m_roomName = roomName;
            if(m_toolTip != null)
            {
                // The tooltip reads as level, slash, region, then Ranked or Casual in brackets.
                m_toolTip.text = string.Format("{0} / {1} ({2})",level, region, ranked ? "Ranked" : "Casual");
            }
            InteractionLocked = !display;
            LookLocked = !display;
            gameObject.SetActive(display);
        }

        public override void Interact()
        {
            base.Interact();
            if (string.IsNullOrEmpty(m_textComponent.text))
            {
                return;
            }
            // A coroutine started by name can be stopped by that name, so a second press cancels
            // the earlier attempt before a new one begins.
            StopCoroutine("HoldUntilConnected");
            StartCoroutine("HoldUntilConnected");
        }

        private IEnumerator HoldUntilConnected()
        {
            // Locking every Interactable blocks further presses while the server switch is under
            // way.
            Interactable.LockAllInteraction = true;
            Interactable.LockAllLook = true;
            // Waits on whatever ChangeServer returns before going on.
            yield return PunSingleton<NetworkMain>.Instance.ChangeServer(m_region, false);
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty, null, null);
            if (!string.IsNullOrEmpty(m_level))
            {
                // The level string is parsed as an Arena member name, so it must match one
                // exactly; Enum.Parse throws otherwise.
                MonoSingleton<Mirror>.Instance.SetLevelSelection((int)Enum.Parse(typeof(Arena), m_level));
            }
            // The menu is closed and a room joined only when Mirror.Interact(true) returns true.
            if (MonoSingleton<Mirror>.Instance.Interact(true))
            {
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.Close);
                // An empty room name falls back to "DefaultRoom".
                PunSingleton<NetworkMain>.Instance.JoinRoom(!string.IsNullOrEmpty(m_roomName) ? m_roomName : "DefaultRoom");
            }

        }
    }
}
