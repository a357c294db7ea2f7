using Assets.Scripts.Tiles;

namespace Assets.Scripts.Interfaces
{
    /// <summary>
    /// A spell that targets tiles and is given a tile to highlight.
    /// </summary>
    public interface ITileSpell
    {
        void GetHighlightTile(Tile tile);
    }
}
