using UnityEngine;

// Raises and lowers the vines of a Wall of Thorns over m_morphTime seconds; IsAnimating while they move.
public class MeshMorpher : MonoBehaviour
{
    public float m_morphTime = 1f;

    float m_weight;     // 0: vines down, 1: vines up
    float m_target;

    public bool IsAnimating { get { return m_weight != m_target; } }

    public void SetVinesActive(bool active)
    {
        m_target = active ? 1f : 0f;
    }

    void Update()
    {
        m_weight = Mathf.MoveTowards(m_weight, m_target, m_morphTime > 0f ? Time.deltaTime / m_morphTime : 1f);
    }
}
