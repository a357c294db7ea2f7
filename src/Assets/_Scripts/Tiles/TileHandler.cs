using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tiles;

public class TileHandler : MonoSingleton<TileHandler>
{
    private const string TINT_COLOR_PROPERTY = "_TintColor";

    #region Properties
    /// <summary>
    /// Lazy instantiate property, checks for the full list every time accessed.
    /// </summary>
    public List<Tile> AllTiles
    {
        // Rebuilt only while null or empty; once filled, tiles enabled or destroyed later are not
        // reflected.
        get
        {
            if (m_allTiles == null || m_allTiles.Count == 0)
            {
                m_allTiles = new List<Tile>();
                m_allTiles.AddRange(FindObjectsOfType<Tile>());
                // Sorted by GameObject name, so list order follows naming rather than scene order.
                m_allTiles = m_allTiles.OrderBy(x => x.name).ToList();
            }
            return (m_allTiles);
        }
    }
    #endregion

    #region Fields
    // Non-Statics
    public Renderer[] m_tileOneRenderers;
    public Color[] m_materialTints;

    /// <summary>
    /// The sprite sheet is X columns by Y rows; both must be non-zero because they divide and mod
    /// in Start and Update.
    /// </summary>
    public int m_uvAnimationTileX = 4;
    public int m_uvAnimationTileY = 4;
    public float m_framesPerSecond = 30f;

    private List<Tile> m_allTiles;

    private Vector2 m_size;
    #endregion

    private void Start()
    {
        if (m_tileOneRenderers == null || m_tileOneRenderers.Length <= 0) { return; }
        // Cell size in UV space: a 4x4 sheet gives (0.25, 0.25).
        m_size = new Vector2(1.0f / m_uvAnimationTileX, 1.0f / m_uvAnimationTileY);
        // sharedMaterial edits the material asset itself, so every renderer using it changes
        // together and editor changes persist on the asset.
        for (int iRenderer = 0; iRenderer < m_tileOneRenderers.Length; iRenderer++)
            m_tileOneRenderers[iRenderer].sharedMaterial.SetTextureOffset("_MainTex", m_size);
    }

    /// <summary>
    /// Tile animation effects occur in here; the frame retrieved by the <c>index</c> picks a cell of the
    /// sprite sheet - then updates the sharedMaterial texture offset.
    /// </summary>
    private void Update()
    {
        if (m_tileOneRenderers == null || m_tileOneRenderers.Length <= 0) { return; }
        // Frame counter from elapsed time: at 30 fps, Time.time 2.5 gives frame 75.
        int index = Mathf.FloorToInt(Time.time * m_framesPerSecond);
        // Wraps into the sheet: 75 % 16 = 11 for a 4x4 sheet.
        index %= m_uvAnimationTileX * m_uvAnimationTileY;
        // Row-major cell: frame 11 is column 3, row 2.
        int uIndex = index % m_uvAnimationTileX;
        int vIndex = index / m_uvAnimationTileX;

        // V is flipped because UV origin is bottom-left while rows count from the top: row 2 gives
        // 1 - 0.25 - 0.5 = 0.25, offset (0.75, 0.25).
        Vector2 offset = new Vector2(uIndex * m_size.x, 1.0f - m_size.y - vIndex * m_size.y);

        if (m_tileOneRenderers.Length == 1)
        {
            m_tileOneRenderers[0].sharedMaterial.SetTextureOffset("_MainTex", offset);
        }
        else
        {
            for (int i = 0; i < m_tileOneRenderers.Length; i++)
            {
                m_tileOneRenderers[i].sharedMaterial.SetTextureOffset("_MainTex", offset);
            }
        }
    }

    /// <summary>
    /// Changes the tint of the material based off an int value, which represents it's enum cast.
    /// </summary>
    /// <param name="materialIndex"></param>
    public void SetMaterial(int materialIndex)
    {
        // materialIndex must be a valid index into m_materialTints; every renderer gets the same
        // tint through sharedMaterial.
        if (m_tileOneRenderers == null || m_tileOneRenderers.Length <= 0) { return; }
        if (m_tileOneRenderers.Length == 1)
        {
            m_tileOneRenderers[0].sharedMaterial.SetColor(TINT_COLOR_PROPERTY, m_materialTints[materialIndex]);
        }

        else
        {
            for (int i = 0; i < m_tileOneRenderers.Length; i++)
            {
                m_tileOneRenderers[i].sharedMaterial.SetColor(TINT_COLOR_PROPERTY, m_materialTints[materialIndex]);
            }
        }
    }
}
