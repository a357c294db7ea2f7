/*
 * Radial-menu slot holding one spell. Initialize stores the spell, uses its name as the tooltip,
 * and reparents the icon under the slot's first child. Highlighting registers the slot as the wand
 * UI's highlighted relic. SetInteractable tints the mesh with the highlight colour when the slot
 * holds the wand's active spell.
 */
using UnityEngine;

public class RadialElement_Spell : RadialElement
{
    [SerializeField, Header("Spell element")]
    Color m_highlightColor;
    [SerializeField]
    Color m_originalColor;

    public SpellBase Spell { get; private set; }

    public override void Start()
    {
        base.Start();
        SetInteractable(false);
    }

    public void Initialize(WandController wand, SpellBase spell, Transform iconTf)
    {
        if (spell == null)
        {
            // A null spell leaves the slot non-interactable, with no spell or icon assigned.
            SetInteractable(false);
            return;
        }

        Spell = spell;
        SetTooltip(Spell.Name);
        AssignIcon(iconTf);
        // force is true so the unhighlighted state is applied even if m_highlighted is already
        // false.
        SetHighlighted(false, true);
    }

    public void AssignIcon(Transform iconTf, bool enable = false)
    {
        if (m_radialParent == null || iconTf == null) return;
        m_iconTf = iconTf;
        // The icon is reset to the slot's origin with unit scale and no rotation.
        iconTf.SetParent(m_radialParent.GetChild(0));
        iconTf.localScale = Vector3.one;
        iconTf.localPosition = Vector3.zero;
        iconTf.localRotation = Quaternion.identity;
    }

    void SetElementSelected(bool value)
    {
        if (m_affectedMesh == null) return;

        m_affectedMesh.material.SetColor("_TintColor", value ? m_highlightColor : m_originalColor);
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (!m_interactable || inputBtn != InputButtons.Primary)
            return;

        // Pressing only closes the radial UI. The highlighted relic set during highlighting is
        // left in place.
        Wand.UI.ToggleUI(false);
    }
    
    protected override void SetHighlighted(bool value, bool force, bool reset = false)
    {
        if (!force && m_highlighted == value) return;

        base.SetHighlighted(value, force);

        if (value)
        {
            if (Wand != null)
            {
                Wand.UI.HighlightedRelic = this;
            }
        }
        else if (Wand.UI.HighlightedRelic == this)
        {
            Wand.UI.HighlightedRelic = null;
            WriteTooltip(string.Empty);
        }
    }

    public override void SetInteractable(bool active)
    {
        if (LevelLoader.Instance.IsLoadingLevel)
            active = false;

        base.SetInteractable(active);

        // The selection tint is refreshed whenever interactability changes, by comparing this
        // slot's spell with the wand's active spell.
        if (Wand != null && Wand.ActiveSpell != null)
            SetElementSelected(Wand.ActiveSpell == Spell);
    }
}
