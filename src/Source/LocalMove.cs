/*
 * Bobs the object along local y on a sine wave, with amplitude m_moveValue and rate m_speedMp;
 * local x and z are held at 0.
 */
using UnityEngine;

public class LocalMove : MonoBehaviour
{
    public float m_speedMp = 1;
    public float m_moveValue = 0.01f;

    public void Update()
    {
        float move = Mathf.Sin(Time.time * m_speedMp) * m_moveValue;
        transform.localPosition = new Vector3(0, move, 0);
    }
}
