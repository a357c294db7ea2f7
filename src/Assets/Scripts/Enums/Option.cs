/*
 * Names the in-game menu options, from music and VoIP to quit and ready.
 */
namespace Assets.Scripts.Enums
{
    public enum Option
    {
        None,
        Menu,
        Options,
        Music,
        VoIP,
        Grip,
        Quit,
        Ready
    }
}
