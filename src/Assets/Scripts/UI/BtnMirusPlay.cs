/*
 * Mirror play-menu handlers. StartDuel sets the Ranked join state and asks Mirror to load level 0.
 * DuelFriend only opens the friend-duel submenu.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(InteractableButton))]
    public class BtnMirusPlay : UnityEngine.MonoBehaviour
    {
        public void StartDuel()
        {
            MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.Ranked);
            MonoSingleton<Mirror>.Instance.LoadLevel(0);
        }

        public void DuelFriend()
        {
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.DuelFriend);
        }
    }
}
