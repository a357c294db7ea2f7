/*
 * Holds health bars and a blackboard renderer; at Start the blackboard texture is chosen by using
 * the platform type as an index into the screens array.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stand-in class until local testing is achieved.
/// </summary>
public class UI_Basement : MonoSingleton<UI_Basement>
{
    #region Properties

    #endregion

    #region Fields
    [Header("Dummy stats")]
    public CanvasGroup[] m_bars;
    public Image[] m_hp;

    [Header("Blackboard")]
    public Renderer m_blackboardRenderer;
    public Texture[] m_blackboardScreens;
    #endregion

    private void Start()
    {
        if (m_blackboardRenderer == null) { return; }
        m_blackboardRenderer.material.mainTexture = m_blackboardScreens[(int)GameControl.Platform.Type];
    }

    public GameObject GetBar(int index)
    {
        // An index at or past m_hp's length returns null; m_bars is read at the same index.
        return index < m_hp.Length ? m_bars[index].gameObject : null;
    }

    public void UpdateFillAmount(int index, float fillAmount)
    {
        if (index < m_hp.Length)
        {
            m_hp[index].fillAmount = fillAmount;
        }
    }

    public void SetBarActive(int index, bool active)
    {
        if (index < m_hp.Length)
        {
            // Hiding sets alpha to 0 rather than deactivating the object.
            m_bars[index].alpha = active ? 1.0f : 0.0f;
        }
    }
}
