namespace Assets.Scripts.Enums
{
    /// <summary>
    /// How a projectile moves from its launch point to its target.
    /// </summary>
    public enum ProjectileBehaviour
    {
        Arching,
        Straight,
        Threaded,
        Homing,
        Scatter,
        Instant,
        Arrow,
        Tile
    }
}
