/*
 * The matchmaking filter levels; None, with value 0, is the only one.
 */
namespace Assets.Scripts.Enums
{
    public enum MatchmakingFilterLevel
    {
        None = 0
    }
}
