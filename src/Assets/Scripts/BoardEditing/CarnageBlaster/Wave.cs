/*
 * Gathers the EmitterTemplate components on this object and reports the wave as running while any
 * template's emitter object is still active; with no templates it reports false.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave : MonoBehaviour
{
    public List<EmitterTemplate> m_templates;

    void Awake()
    {
        m_templates = new List<EmitterTemplate>();
        m_templates.AddRange(GetComponents<EmitterTemplate>());
    }

    public bool WaveInProgress()
    {
        bool inProgress = false;

        foreach (EmitterTemplate et in m_templates)
        {
            if (et.m_emitter.gameObject.activeSelf)
            {
                inProgress = true;
                break;
            }
        }

        return inProgress;
    }
}
