/*
 * Fixed-damage tile area effect: release aborts when there is no target tile or this spell's
 * effect is already on it; otherwise it clears the highlight, pays mana and spawns the area
 * effect.
 */
using UnityEngine;

public class Spell_StoneDemon : Tile_AreaEffect
{
    #region Variables

    public const int SPELL_DAMAGE = 12;
    public override string SpellDamage { get { return SPELL_DAMAGE.ToString(); } }

    [Header("Demon")]
    public bool m_targetCaster;

    #endregion Variables

    #region Internals

    protected override void OnRelease()
    {
        if (m_newTile == null || m_newTile.GetEffectEnabled(this))
        {
            AbortSpellCasting(false);
            return;
        }

        m_player.ResetHighlightedTile();

        Wand.Wielder.ChangeMana(-m_manaCost, false);
        InstantiateAreaEffect();
    }

    public override bool CanCast()
    {
        // Checks the local player's highlighted tile, not the wand wielder's.
        return !m_casting && m_player.HighlightedTile != null;
    }

    #endregion Internals
}
