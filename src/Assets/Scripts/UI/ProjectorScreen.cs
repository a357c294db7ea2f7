/*
 * Holds a screen renderer and a set of textures, with no behaviour.
 */
using UnityEngine;

public class ProjectorScreen : MonoBehaviour
{
    public UnityEngine.Renderer m_screen;
    public Texture[] m_screens;
}
