/*
 * Each frame, tints this object's material white with the alpha value from GvrArmModel, doing
 * nothing when it has no renderer.
 */
using UnityEngine;

public class CribControllerControls : MonoBehaviour
{
    private Renderer m_renderer;
    
    private void Start()
    {
        m_renderer = GetComponent<Renderer>();
    }

    private void Update()
    {
        if (m_renderer == null)
        {
            return;
        }
        var alpha = GvrArmModel.Instance.alphaValue;
        var color = new Color(1f, 1f, 1f, alpha);
        m_renderer.material.color = color;
    }
}
