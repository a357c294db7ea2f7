/*
 * Spins a UI element about its forward axis at m_speed degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoRotate : MonoBehaviour
{
    public float m_speed = 180;

    RectTransform m_rectTf;

    void Start()
    {
        m_rectTf = GetComponent<RectTransform>();
    }

    void FixedUpdate()
    {
        if (m_rectTf == null) return;

        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
        m_rectTf.Rotate(Vector3.forward, Time.deltaTime * m_speed);
    }
}
