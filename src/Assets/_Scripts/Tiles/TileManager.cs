/*
 * At Awake, and only in single-player, appends each visualizer's visible-tile list to its tile's
 * own list and stores the count on that tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileManager : MonoSingleton<TileManager>
{
    #region properties

    #endregion

    #region fields
    // non-statics
    public bool m_includeVisibleTiles;
    public TileVisualizer[] m_tileHandlers;

    private Tile m_cachedTile;
    private int m_cachedCount;

    #endregion

    private void Awake()
    {
        if (GameControl.IsSinglePlayer)
        {
            foreach (var item in m_tileHandlers)
            {
                item.m_tile.m_visibleTiles.AddRange(item.m_visibleTiles);
                // This is the count of the source list, not of the tile's merged list.
                item.m_tile.m_visibleTileCount = item.m_visibleTiles.Count;
            }
        }
    }
}
