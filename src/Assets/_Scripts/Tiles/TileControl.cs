using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one shared set of detail objects plus per-tile on/off values, so props are configured once
/// here instead of on every tile.
/// </summary>
public class TileControl : MonoSingleton<TileControl>
{
    #region properties

    #endregion

    #region fields
    // non-statics
    [SerializeField]
    [HideInInspector]
    public List<bool> m_detailObjectsToggle = new List<bool>();
    /// <summary>
    /// Entry i of each template's m_displayValues drives m_detailObjects[i].
    /// </summary>
    [SerializeField]
    [HideInInspector]
    public List<Transform> m_detailObjects = new List<Transform>();
    [SerializeField]
    public List<TileTemplate> m_tileTemplates = new List<TileTemplate>();


    #endregion

    /// <summary>
    /// Activates detail features on tiles according to how the designer set it without putting it on every tile.
    /// </summary>
    /// <param name="tile"></param>
    public void SetTilePropsActive(Tile tile)
    {
        // Don't do it for spectators, or if we receive a Tile that's actually null. Break; the script can't do it.
        if (SceneControl.Instance.LocalSpectator != null || tile == null)
        {
            return;
        }

        // Make sure we have our lists frisky.
        if (m_detailObjects == null || m_detailObjects.Count == 0) { return; }
        // Without templates no tile can be matched, so nothing changes.
        if (m_tileTemplates == null || m_tileTemplates.Count == 0) { return; }

        // create a new bool for the values of
        bool[] values = new bool[m_detailObjects.Count];

        // if we are unable find a tile to get haney from
        if (!CanGetDisplayValues(out values, tile))
        {
            return;
        }

        // Loops over m_detailObjects, so the matched m_displayValues needs at least that many
        // entries or indexing throws.
        for (int i = 0; i < m_detailObjects.Count; i++)
        {
            // Transform is null. Probably destroyed it, we should try to avoid this!
            if (m_detailObjects[i] == null) { continue; }
            m_detailObjects[i].gameObject.SetActive(values[i]);
        }
    }

    /// <summary>
    /// Finds info on the current tile from the templated list, and tries to locate a specific tile by reference using a 'template' from the list. returns false if none are found.
    /// </summary>
    /// <param name="tile"></param>
    /// <returns></returns>
    private bool CanGetDisplayValues(out bool[] values, Tile tile)
    {
        // The first template whose m_tile matches wins; later templates for the same tile are
        // ignored.
        values = null;

        for (int i = 0; i < m_tileTemplates.Count; i++)
        {
            if (m_tileTemplates[i].m_tile != tile)
            {
                continue;
            }
            values = m_tileTemplates[i].m_displayValues;
            break;
        }

        // test to ensure we're not empty or null: we return false here if so.
        return (values != null && values.Length > 0);
    }

    #region structs
    [System.Serializable]
    public class TileTemplate
    {
        [SerializeField]
        public Tile m_tile;
        [SerializeField]
        public bool[] m_displayValues;
    }
    #endregion
}
