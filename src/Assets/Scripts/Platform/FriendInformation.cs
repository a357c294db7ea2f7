/*
 * Data about one friend for invites, with a presence status taken from the Oculus Platform SDK's
 * UserPresenceStatus.
 */
using Oculus.Platform;

namespace Assets.Scripts.Platform
{
    public class FriendInformation
    {
        public string OculusID { get; set; }

        public string InviteToken { get; set; }

        public string SmallImageUrl { get; set; }

        public UserPresenceStatus PresenceStatus { get; set; }
    }
}
