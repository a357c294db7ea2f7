/*
 * The kinds of spectator info; MATCH_STATUS, with value 0, is the only one.
 */
namespace Assets.Scripts.Enums
{
    public enum SpectatorInfoType
    {
        MATCH_STATUS = 0
    }
}
