/*
 * Names the ways a player enters a match: ranked, hosting, exploring or joining.
 */
namespace Assets.Scripts.Enums
{
    public enum JoinState
    {
        Ranked,
        HostPublic,
        HostInviteOnly,
        Exploration,
        Join
    }
}
