/*
 * Two handlers for how a hosted friend match can be joined, invite-only or public. Both record the
 * choice as Mirror's join state and then open the level select menu; they differ only in the state
 * they set.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using Photon;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(InteractableButton))]
    public class BtnMirusHostFriend : UnityEngine.MonoBehaviour
    {
        public void InviteOnly()
        {
            MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.HostInviteOnly);
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.LevelSelect);
        }
        public void Public()
        {
            MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.HostPublic);
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.LevelSelect);
        }
    }
}
