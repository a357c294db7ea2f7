/*
 * Shows the current wand loadout by moving spell icons onto the wand's relics. Start calls
 * UpdateLoadout only when WandManager reports a non-empty loadout. UpdateLoadout first calls
 * ResetIcons to collect every icon back under the icon parent and hide it. It then raises the
 * wand's render queue and walks spell slots 0 to 4, pairing slot n with relic n-1 and showing the
 * matching icon there.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerWand : MonoBehaviour
{
    #region Variables: Inspector

    [SerializeField] private Transform m_iconParent;

    #endregion // Variables: Inspector

    #region Variables: Non-Inspector

    private List<Transform> m_icons;

    #endregion // Variables: Non-Inspector

    ////////////////////////////////////////
    // MonoBehaviour Functions            //
    ////////////////////////////////////////

    #region MonoBehaviour Functions

    // On Start
    private void Start()
    {
        // Check if Wand Loadout is assigned
        if (!string.IsNullOrEmpty(WandManager.GetLoadout())) { UpdateLoadout(); }
    }

    #endregion // MonoBehaviour Functions

    ////////////////////////////////////////
    // Private Functions                  //
    ////////////////////////////////////////

    #region Private Functions

    private void ResetIcons()
    {
        // The list is filled only on the first call, while every icon is still a child of
        // m_iconParent. Later calls can still find icons that an earlier update moved under
        // relics.
        if (m_icons == null)
        {
            m_icons = new List<Transform>();
            for (int cnt = 0; cnt < m_iconParent.childCount; ++cnt) { m_icons.Add(m_iconParent.GetChild(cnt)); }
        }

        // Each icon goes back under the icon parent and is hidden, so a slot that is now empty or
        // has no relic shows nothing.
        for (int cnt = 0; cnt < m_icons.Count; ++cnt)
        {
            m_icons[cnt].SetParent(m_iconParent);
            m_icons[cnt].gameObject.SetActive(false);
        }
    }

    public void UpdateLoadout()
    {
        ResetIcons();
        // Update Renderer Queue
        ////////////////////////
        Renderer wandRend = GetComponentInChildren<Renderer>();
        if (wandRend != null)
        {
            // Sets queue 4000 on the first child Renderer found, and on the Renderer of that
            // object's first child.
            wandRend.material.renderQueue = 4000;
            wandRend.transform.GetChild(0).GetComponent<Renderer>().material.renderQueue = 4000;
        }

        // Cache UI icons
        ////////////////////////
        List<Spells> spells = new List<Spells>();

        Relic[] relics = GetComponentsInChildren<Relic>();
        // Slot 0 is read but gets no icon. Slots 1 to 4 use relics[0] to relics[3].
        for (int cnt = 0; cnt < 5; ++cnt)
        {
            Spells spell = WandManager.GetSpell(cnt);
            spells.Add(spell);

            // A slot gets an icon only if a relic exists for it. With 3 relics, slots 1 to 3 get
            // icons and slot 4 is skipped because 3 < 4.
            if (cnt > 0 && relics.Length >= cnt)
            {
                Relic relic = relics[cnt - 1];
                if (spell != Spells.Spell_None)
                {
                    // The enum name loses its first six characters and is lower-cased, so
                    // Spell_StoneDemon is looked up as "stonedemon".
                    Transform iconTf = m_iconParent.RetrieveChild(
                        spell.ToString().Substring(6).ToLower(), true, true);
                    AssignIcon(iconTf, relic.transform.GetChild(0));
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if either transform is null.
    /// </summary>
    public void AssignIcon(Transform iconTf, Transform parent)
    {
        if (iconTf == null || parent == null) { return; }

        iconTf.SetParent(parent);
        // Resets the local transform so the icon sits at the parent's origin, unrotated and at
        // unit scale, whatever its previous parent was.
        iconTf.localScale       = Vector3.one;
        iconTf.localPosition    = Vector3.zero;
        iconTf.localRotation    = Quaternion.identity;
        iconTf.gameObject.SetActive(true);
    }

    #endregion // Private Functions
}
