using Assets.Scripts.Relics;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Wand
{
    public class PlayerWand : MonoBehaviour
    {
        /// <summary>
        /// Holds transform where spell icons and effects are parented to;
        /// </summary>
        [SerializeField]
        private Transform m_iconParent;

        /// <summary>
        /// Holds references to renderers of all icon objects;
        /// </summary>
        private List<Renderer> m_icons;

        /// <summary>
        /// Disables all spell icon and VFX gameobjects (for initialization and spell changes);
        /// </summary>
        private void ResetIcons()
        {
            // The renderer cache is built only once, when it is empty. It includes inactive
            // children, since every icon starts out hidden.
            if (m_icons == null || m_icons.IsEmpty())
            {
                m_icons = new List<Renderer>();
                m_icons.AddRange(m_iconParent.GetComponentsInChildren<Renderer>(true));
            }

            for (int i = 0; i < m_icons.Count; i++)
            {
                // Every icon goes back under m_iconParent before it is hidden, so each loadout
                // change starts from the same hierarchy.
                m_icons[i].transform.SetParent(m_iconParent);
                m_icons[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This method changes the spell icons and effects on the wand;
        /// </summary>
        /// <param name="spells"></param>
        public void UpdateLoadout(out List<Relic> relics, SpellBase[] spells)
        {
            relics = new List<Relic>();

            // With an empty spell array the icons are left as they are and no relics are returned.
            if (spells.IsEmpty())
                return;

            ResetIcons();
            List<Transform> relicIcons = transform.RetrieveChildren("Relic_Icon");

            if (relicIcons.IsEmpty())
                return;

            // Icons are filled in reverse order. For example, 5 spells and 4 icons start at icon
            // 3: spell 0 gets icon 3 and spell 3 gets icon 0. Spell 4 has no icon and is skipped.
            int relicIndexOffset = Mathf.Min(spells.Length, relicIcons.Count) - 1;
            for (int i = 0; i < spells.Length; i++)
            {
                Enums.Spell spellType = spells[i].Type;

                if (i >= relicIcons.Count)
                    continue;

                Transform iconTransform = relicIcons[relicIndexOffset];
                relicIndexOffset--;

                Relic relic = iconTransform.GetComponentInParent<Relic>();
                if (relic == null)
                {
                    relic = iconTransform.parent.GetComponent<Relic>();
                    if (relic == null)
                        continue;
                }

                // A relic is listed even when its spell type is None. It just gets no icon.
                relics.Add(relic);

                if (spellType != Enums.Spell.None)
                {
                    // The first six characters are dropped and the rest lowercased to form the
                    // child name, so Spell_Teleport looks up "teleport".
                    Transform iconElement = m_iconParent.RetrieveChild(spellType.ToString().Substring(6).ToLower());
                    relic.AssignIcon(iconElement, iconTransform);
                }
            }
        }
    }
}
