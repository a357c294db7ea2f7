/*
 * Says how the application was launched: normally, from an invite, or coordinated.
 */
namespace Assets.Scripts.Enums
{
    public enum LaunchType
    {
        Normal,
        Invite,
        Coordinated
    }
}
