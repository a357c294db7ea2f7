/*
 * Platform rooms for friend matches: create or join a room by id with a callback once joined,
 * invite users by token, manage the room description, and fetch invitable users as
 * FriendInformation.
 */
using System;
using Assets.Scripts.Platform;

namespace Assets.Scripts.Interfaces
{
    public interface IPlatformFriendInvite
    {
        bool InRoom { get; }

        ulong CurrentRoomID { get; }

        void LeaveRoom();

        void AcceptInvite();

        void CreateAndJoinPrivateRoom(Action onJoinedRoom);

        void JoinRoom(ulong roomId, Action onJoinedRoom);

        void InviteUser(ulong roomId, string inviteToken);

        void SetRoomDescription(string description);

        string GetRoomDescription();

        void GetInvitableUsers();

        FriendInformation[] GetUserList();
    }
}
