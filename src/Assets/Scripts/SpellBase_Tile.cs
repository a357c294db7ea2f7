/*
 * Base for spells that target a highlighted tile. It moves a highlight effect onto the chosen
 * tile, asks SceneControl to refresh tile occupancy and availability when the spell is selected or
 * changed, and on press restarts the PrepareFire coroutine before the empty OnPress hook.
 * Subclasses fill the press, hold and release hooks and use m_newTile, which an abort clears.
 */
using UnityEngine;

public abstract class SpellBase_Tile : SpellBase
{
    #region Variables

    [Header("Tile Spell")]
    public GameObject m_tileHighlightEffect;
    public bool m_highlightLookAtPlayer;

    protected Tile m_newTile;

    #endregion Variables

    #region Internals

    public void HighlightTile(Tile tile)
    {
        if (m_tileHighlightEffect == null || gameObject == null)
            return;

        // A null tile puts the effect back under the spell's own transform and hides it.
        if (tile == null)
        {
            m_tileHighlightEffect.transform.SetParent(transform);
            m_tileHighlightEffect.SetActive(false);
            return;
        }

        m_tileHighlightEffect.transform.SetParent(tile.transform);
        // Zero local position centres the effect on the tile it is now parented to.
        m_tileHighlightEffect.transform.localPosition = Vector3.zero;

        if (m_highlightLookAtPlayer)
        {
            Vector3 lookPos = m_player.CameraRig.position;
            // Levelling the look target to the effect's own height turns it only around the
            // vertical axis toward the player.
            lookPos.y = m_tileHighlightEffect.transform.position.y;
            m_tileHighlightEffect.transform.LookAt(lookPos);
        }

        m_tileHighlightEffect.SetActive(true);
    }

    public override void OnSpellSelect()
    {
        if (SceneControl.Instance == null)
            return;

        SceneControl.Instance.UpdateOccupiedTiles();
        SceneControl.Instance.UpdateTileAvailability();
    }

    public override void OnSpellChange()
    {
        if (m_tileHighlightEffect != null)
            m_tileHighlightEffect.SetActive(false);

        if (SceneControl.Instance != null)
            SceneControl.Instance.UpdateTileAvailability();
    }

    public override void SpellPress()
    {
        if (!CanCast())
            return;

        if (Wand.OutOfMana(m_manaCost))
            return;

        m_casting = true;

        // Stopping by name before starting means that only one PrepareFire runs at a time.
        StopCoroutine("PrepareFire");
        StartCoroutine("PrepareFire");

        OnPress();
    }

    protected override void OnPress()
    {
    }

    protected override void OnHold()
    {
    }

    protected override void OnRelease()
    {
    }

    public override void AbortSpellCasting(bool discret = false)
    {
        if (Wielder.m_mode == PawnMode.Wizard)
            InputManager.Instance.ResetRequired = true;

        m_casting = false;

        SetHoldEffectActive(false);

        m_newTile = null;
    }

    public override bool CanCast()
    {
        // A tile must be highlighted by the wand's wielder and no cast may be in progress.
        return !m_casting && Wand.Wielder.HighlightedTile != null;
    }

    #endregion Internals
}
