/*
 * On Awake, gives each active child Relic whose name lacks Teleport a three-material array that
 * Relic.SetState indexes by state.
 */
using UnityEngine;

public class RelicMaterialHandler : MonoBehaviour
{
#region CLASS_FIELDS

    public Material m_normal;

    public Material m_highlight;

    public Material m_inactive;

#endregion

#region TSMB

    void Awake()
    {
        Relic[] relics = GetComponentsInChildren<Relic>();

        for (int i = 0; i < relics.Length; i++)
        {
            if (relics[i].name.Contains("Teleport"))
            {
                continue;
            }

            // This order matches RelicStates: 0 Active, 1 InActive, 2 Highlighted.
            relics[i].m_materials = new Material[] { m_normal, m_inactive, m_highlight };
        }
    }

#endregion
}
