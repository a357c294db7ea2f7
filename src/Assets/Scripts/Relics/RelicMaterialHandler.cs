/*
 * Gives every Relic under this object, except those whose name contains "Teleport", the same three
 * shared materials when the object wakes.
 */
using UnityEngine;

namespace Assets.Scripts.Relics
{
    public class RelicMaterialHandler : MonoBehaviour
    {
        public Material m_normal;
        public Material m_highlight;
        public Material m_inactive;

        void Awake()
        {
            var relics = GetComponentsInChildren<Relic>();
            for (int i = 0; i < relics.Length; ++i)
            {
                // Teleport relics keep their own materials.
                if (relics[i].name.Contains("Teleport"))
                    continue;

                // The array order is normal, inactive, highlight, which differs from the field
                // order.
                relics[i].m_materials = new[] { m_normal, m_inactive, m_highlight };
            }
        }
    }
}
