/*
 * Fills a fixed set of FriendInvite slots with online friends who can be invited to the player's
 * room. ToggleActive either closes the list when any slot is showing, or starts a lookup: it locks
 * the button collider, enables the rotating radial element and runs CheckFriends. CheckFriends
 * makes sure a private room exists, waits for its description and the user list, then populates
 * the slots. FriendsCallback, stored as the completion callback, unlocks the button and resets the
 * radial element; it also runs on enable to return to the idle state.
 */
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.Utils;
using Oculus.Platform;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class FriendsController : MonoBehaviour
    {
        [SerializeField] private Collider m_btnCollider;

        [SerializeField] private RadialElement_Rotate m_radialRotate;
        [SerializeField] private Transform m_friendsCanvasGroup;
        [SerializeField] private FriendInvite[] m_friendInviteHandlers;

        /// <summary>
        /// Callback held during a lookup and invoked at the end of CreateAndPrepareRoom.
        /// </summary>
        private Action OnFriendsUpdated;

        private void OnEnable()
        {
            FriendsCallback();
        }

        private void OnDisable()
        {
            // Stopping coroutines here abandons any lookup in progress, so its callback never
            // runs; OnEnable restores the button instead.
            StopAllCoroutines();
            ClearFriends();
        }

        public void ToggleActive()
        {
            // A second press acts as a close: if any slot was visible, all slots are hidden and no
            // new lookup starts.
            if (ClearFriends())
                return;

            m_btnCollider.enabled = false;
            m_radialRotate.enabled = true;
            CheckFriends(FriendsCallback);
        }

        private void FriendsCallback()
        {
            m_btnCollider.enabled = true;
            m_radialRotate.Reset();
        }

        public void SetTransform(Transform parent)
        {
            if (m_friendsCanvasGroup == null)
                return;

            // Places the group 0.55 units above the parent, turned 180 degrees about the vertical
            // axis relative to the parent, before showing it.
            m_friendsCanvasGroup.position = parent.position + Vector3.up * 0.55f;
            m_friendsCanvasGroup.rotation = Quaternion.Euler(parent.rotation.eulerAngles + new Vector3(0, 180f, 0));
            m_friendsCanvasGroup.gameObject.SetActive(true);
        }

        private void CheckFriends(Action callback)
        {
            // When the game is full no invites are fetched, and the callback runs at once so the
            // button is unlocked again.
            if (PlayerManager.Instance.IsGameFull)
            {
                if (callback != null)
                    callback();

                return;
            }

            OnFriendsUpdated = callback;
            ClearFriends();

            // Skip creating a room if the player is already in Social room.
            if (GameControl.Instance.IsPlayerInSocialRoom)
                StartCoroutine(CreateAndPrepareRoom());
            else
                GameControl.Instance.CreateAndJoinPrivateRoom(OnJoinedPrivateRoom);
        }

        /// <summary>
        /// Hides every slot and reports whether at least one was visible beforehand.
        /// </summary>
        private bool ClearFriends()
        {
            bool activeFriend = false;

            foreach (FriendInvite friendUI in m_friendInviteHandlers)
            {
                if (!activeFriend && friendUI.gameObject.activeSelf)
                    activeFriend = true;

                friendUI.gameObject.SetActive(false);
            }
            return activeFriend;
        }

        private void OnJoinedPrivateRoom()
        {
            // Publishes the room name and cloud region, joined by a fixed separator, as the room
            // description. CreateAndPrepareRoom waits until that description is non-empty.
            GameControl.Instance.SetRoomDescription(string.Format("{0}{1}{2}", PhotonNetwork.room.name, "@£$€", PhotonNetwork.networkingPeer.CloudRegion));
            StartCoroutine(CreateAndPrepareRoom());
        }

        private IEnumerator CreateAndPrepareRoom()
        {
            // Wait for room description to be set
            while (string.IsNullOrEmpty(GameControl.Instance.GetRoomDescription()))
                yield return null;

            GameControl.Instance.GetInvitableUsers();

            // Slots are filled only on Oculus platforms; elsewhere the coroutine goes straight to
            // the callback.
            if (GameControl.Instance.Platform.Type.ContainsFlag(Enums.PlatformTarget.Oculus))
            {
                // Wait for the list to be filled with friend info
                while (GameControl.Instance.GetUserList() == null)
                    yield return null;

                var oculusUsers = GameControl.Instance.GetUserList();
                ulong roomId = GameControl.Instance.GetRoomID();

                // Walks users in list order and fills slots consecutively with online users only,
                // stopping when the slots run out. An offline user hides the slot the next online
                // user would take. So with users offline then online, the first slot is hidden and
                // then filled by the second user.
                int slot = 0;
                for (int i = 0; i < oculusUsers.Length; i++)
                {
                    if (slot >= m_friendInviteHandlers.Length)
                        break;

                    var ui = m_friendInviteHandlers[slot];
                    
                    if (oculusUsers[i].PresenceStatus == UserPresenceStatus.Online)
                    {
                        ui.gameObject.SetActive(true);
                        ui.SetUser(oculusUsers[i].OculusID, oculusUsers[i].InviteToken, roomId, oculusUsers[i].SmallImageUrl);
                        slot++;
                    }
                    else
                        ui.gameObject.SetActive(false);
                }
            }

            if (OnFriendsUpdated != null)
                OnFriendsUpdated();
        }
    }
}
