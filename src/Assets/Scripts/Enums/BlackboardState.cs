/*
 * Numbers the blackboard pages, from news and profile to leaderboards and options.
 */
namespace Assets.Scripts.Enums
{
    public enum BlackboardState
    {
        News = 0,
        Profile = 1,
        Credits = 2,
        Tutorial = 3,
        Leaderboards = 4,
        Options = 5
    }
}
