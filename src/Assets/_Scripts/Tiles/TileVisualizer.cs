/*
 * Serializable inspector entry pairing a tile with the tiles visible from it; TileManager copies
 * these lists in single-player.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Tiles;

[System.Serializable]
public class TileVisualizer
{
    #region Properties

    #endregion

    #region Fields
    [SerializeField]
    public Tile m_tile;
    [SerializeField]
    public List<Tile> m_visibleTiles = new List<Tile>();
    #endregion
}
