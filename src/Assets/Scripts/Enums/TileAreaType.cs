/*
 * The shape of a tile area: square or circle.
 */
namespace Assets.Scripts.Enums
{
    public enum TileAreaType
    {
        Square,
        Circle
    }
}
