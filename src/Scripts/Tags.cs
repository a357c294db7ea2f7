// The scene tags the projectile movers compare colliders against (the same names ProjectileMover writes out).
public static class Tags
{
    public const string Player = "Player";
    public const string Destructable = "Destructable";
    public const string Dummy = "Dummy";
    public const string Lava = "Lava";
    public const string Environment = "Environment";
    public const string Tile = "Tile";
    public const string Shield = "Shield";
    public const string KillPlane = "KillPlane";
}
