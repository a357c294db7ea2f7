/*
 * Plays a sprite-sheet animation on this object's renderer material: the main texture is scaled to
 * one tile, and each frame its offset steps through the grid at m_framesPerSecond, driven by game
 * time.
 */
using UnityEngine;

public class AnimatedTextureUV : MonoBehaviour
{
	private Material m_material;

    public int m_uvAnimationTileX = 4;
    public int m_uvAnimationTileY = 4;
    public float m_framesPerSecond = 30;
	private Vector2 m_size;

	void Start()
	{
        m_material = GetComponent<Renderer>().material;
        m_size = new Vector2(1.0f / m_uvAnimationTileX, 1.0f / m_uvAnimationTileY);
        m_material.SetTextureScale("_MainTex", m_size);
    }

    void Update()
	{
        int index = Mathf.FloorToInt(Time.time * m_framesPerSecond);
        index = index % (m_uvAnimationTileX * m_uvAnimationTileY);

        int uIndex = index % m_uvAnimationTileX;
        int vIndex = index / m_uvAnimationTileX;

        // Frames run left to right from the top row. In a 4x4 grid, index 5 gives the offset
        // (0.25, 0.5).
        Vector2 offset = new Vector2(uIndex * m_size.x, 1.0f - m_size.y - vIndex * m_size.y);
        m_material.SetTextureOffset("_MainTex", offset);
	}
}
