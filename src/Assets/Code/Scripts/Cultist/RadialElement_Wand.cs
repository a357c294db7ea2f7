/*
 * Radial menu entry tied to one wand loadout. It is shown only when a LoadoutWand is linked and
 * WandManager reports that wand's loadout complete, and it tints its mesh to mark the selected
 * wand. Trigger presses and look enter/exit are forwarded to the LoadoutWand. Every highlight
 * change also refreshes the tooltip with the loadout's spell names, built from WandManager's
 * dash-separated loadout string.
 */
using UnityEngine;

/// <summary>
/// Every radial item is responsible for its visual and behavioral representation.
/// </summary>
public class RadialElement_Wand : RadialElement
{
    [SerializeField]
    [Header("Wand Selection")]
    private LoadoutWand m_loadoutWand = null;
    [SerializeField]
    private Color m_highlightColor;
    [SerializeField]
    private Color m_originalColor;
    private string m_spellList = string.Empty;

    public override void Start()
    {
        base.Start();

        // Starts hidden when no LoadoutWand is linked or when that wand's loadout is not complete
        // yet.
        SetElementActive(m_loadoutWand != null && WandManager.LoadoutIsComplete(m_loadoutWand.WandIndex));
    }

    /// <summary>
    /// Overridden base function to accommodate a loadout.
    /// </summary>
    public override void SetElementActive(bool active)
    {
        base.SetElementActive(active);

        // The linked wand model is shown or hidden together with this element.
        if (m_loadoutWand != null)
            m_loadoutWand.gameObject.SetActive(active);
    }

    /// <summary>
    /// Sets the loadout material to highlighted (also suggests it is currently selected).
    /// </summary>
    private void SetElementSelected(bool value)
    {
        if (m_affectedMesh == null)
            return;

        // Only the _TintColor shader property changes; m_originalColor is the tint an unselected
        // element goes back to.
        m_affectedMesh.material.SetColor("_TintColor", value ? m_highlightColor : m_originalColor);
    }

    protected override void Interact(InputButtons inputBtn)
    {
        // Only the trigger acts; other buttons return before the base class sees them.
        if (inputBtn != InputButtons.Trigger)
            return;

        base.Interact(inputBtn);

        // Reset tooltip.
        WriteTooltip(string.Empty);
        // Forcing the un-highlight bypasses the same-state check, so OnLookExit still reaches the
        // LoadoutWand after the press even if the element was already unhighlighted.
        SetHighlighted(false, false, true);

        if (m_loadoutWand != null)
            m_loadoutWand.OnInteract(inputBtn);
    }

    public override void SetInteractable(bool active)
    {
        // Never interactable while a level is loading, or when this wand's loadout is not
        // complete.
        if (LevelLoader.Instance.IsLoadingLevel)
            active = false;

        if (m_loadoutWand == null || !WandManager.LoadoutIsComplete(m_loadoutWand.WandIndex))
            active = false;

        base.SetInteractable(active);

        // The selection tint is refreshed only when enabling; a disabled element keeps its last
        // tint.
        if (active)
            SetElementSelected(m_loadoutWand != null && m_loadoutWand.IsSelected);
    }

    protected override void SetHighlighted(bool value, bool force, bool reset = false)
    {
        // Repeat calls with the same state return unless forced, so look enter and exit reach the
        // LoadoutWand once per change.
        if (!force && m_highlighted == value)
            return;

        SetTooltip(GetLoadout(), false, false);

        base.SetHighlighted(value, force, false);

        if (m_loadoutWand == null)
            return;

        if (value)
            m_loadoutWand.OnLookEnter();
        else
            m_loadoutWand.OnLookExit();
    }

    private string GetLoadout()
    {
        if (m_spellList == WandManager.GetLoadout(m_loadoutWand.WandIndex))
            return m_spellList;

        // For example, "3-5-12" splits into ["3","5","12"]; the first field is skipped, and each
        // later field is parsed, cast to Spells and written by enum name, one per line.
        string[] loadout = WandManager.GetLoadout(m_loadoutWand.WandIndex).Split(new char[] { '-' });
        string output = string.Empty;
        for (int i = 1; i < loadout.Length; i++)
        {
            output += (Spells)int.Parse(loadout[i]);
            if (i < loadout.Length - 1)
                output += "\n";
        }

        // Each enum name loses its "Spell_" prefix, so Spell_Teleport reads "Teleport", and the
        // result is then spaced by the SplitCamelCase extension.
        return output.Replace("Spell_", string.Empty).SplitCamelCase();
    }
}
