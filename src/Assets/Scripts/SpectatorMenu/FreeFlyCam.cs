/*
 * Flies the object from keyboard and mouse each frame, but only after SetFreeFlyActive(true): keys
 * move it at a speed scaled by frame time, and holding the right button turns it by the mouse
 * movement since the previous frame.
 */
using UnityEngine;

/// <summary>
/// The spectator's free-flying camera: while active, W/A/S/D move it, Q/E lower and raise it (Shift faster)
/// and dragging with the right mouse button turns it.
/// </summary>
public class FreeFlyCam : MonoBehaviour
{
    [SerializeField]
    private float m_moveSpeed = 4f;
    [SerializeField]
    private float m_fastMultiplier = 3f;
    [SerializeField]
    private float m_lookSpeed = 0.2f;

    private bool m_active;
    private Vector3 m_lastMousePosition;

    public bool IsActive
    {
        get { return m_active; }
    }

    public void SetFreeFlyActive(bool active)
    {
        m_active = active;
        // Resets the drag origin, so mouse movement made while inactive is not read as a turn.
        m_lastMousePosition = Input.mousePosition;
    }

    private void Update()
    {
        if (!m_active)
        {
            return;
        }

        Vector3 move = Vector3.zero;
        // Forward and right follow the current facing while Q and E use world up; the sum isn't
        // normalized, so W+D moves about 1.41 times as fast.
        if (Input.GetKey(KeyCode.W)) move += transform.forward;
        if (Input.GetKey(KeyCode.S)) move -= transform.forward;
        if (Input.GetKey(KeyCode.D)) move += transform.right;
        if (Input.GetKey(KeyCode.A)) move -= transform.right;
        if (Input.GetKey(KeyCode.E)) move += Vector3.up;
        if (Input.GetKey(KeyCode.Q)) move -= Vector3.up;

        float speed = m_moveSpeed * (Input.GetKey(KeyCode.LeftShift) ? m_fastMultiplier : 1f);
        transform.position += move * speed * Time.deltaTime;

        Vector3 mousePosition = Input.mousePosition;
        if (Input.GetMouseButton(1))
        {
            Vector3 delta = mousePosition - m_lastMousePosition;
            Vector3 euler = transform.eulerAngles;
            // Roll is forced to zero; at a look speed of 0.2, a 10-pixel sideways drag turns the
            // camera 2 degrees.
            transform.rotation = Quaternion.Euler(euler.x - delta.y * m_lookSpeed, euler.y + delta.x * m_lookSpeed, 0f);
        }
        m_lastMousePosition = mousePosition;
    }
}
