using UnityEngine;

/// <summary>
/// A spectator stats orb (health or mana): its fill, 0 to 1, is the "_Fill" value of its renderer's material.
/// </summary>
public class OrbFill : MonoBehaviour
{
    private const string FillProperty = "_Fill";

    private float m_fill = 1f;
    private Renderer m_renderer;

    public float Fill
    {
        get { return m_fill; }
        set
        {
            m_fill = Mathf.Clamp01(value);
            if (m_renderer == null)
            {
                m_renderer = GetComponent<Renderer>();
            }
            if (m_renderer != null)
            {
                m_renderer.material.SetFloat(FillProperty, m_fill);
            }
        }
    }
}
