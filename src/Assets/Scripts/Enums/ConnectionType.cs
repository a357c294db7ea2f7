/*
 * Numbers the connection kinds, from debug and internal to release, beta and trailer.
 */
namespace Assets.Scripts.Enums
{
    public enum ConnectionType
    {
        Debug = 0,
        Internal = 1,
        Showcase = 2,
        Release = 3,
        Beta = 4,
        Trailer = 5
    }
}
