/*
 * Button handlers for the mirror's friend-duel menu: join a friend, host, or list levels for
 * exploration. Each handler that changes mode sets Mirror's join state first and then switches or
 * refreshes the menu.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using Photon;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(InteractableButton))]
    public class BtnMirusDuelFriend : UnityEngine.MonoBehaviour
    {
        public void JoinFriend()
        {
            MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.Join);
            // The join state is already set to Join when the friends list is refreshed.
            MonoSingleton<UI_Mirus>.Instance.UpdateFriendsList();
        }

        public void HostFriend()
        {
            // Clears any mirror message before the hosting options are shown.
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty, null, null);
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.HostFriend);
        }
        public void ListLevels()
        {
            MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.Exploration);
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.ExplorationSelectLevel);
        }
    }
}
