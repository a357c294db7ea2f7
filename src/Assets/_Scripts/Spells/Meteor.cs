/*
 * A meteor spell that targets the tile found near the player's aim point and lays out a
 * three-point falling arc onto it for the wand to draw.
 */
using UnityEngine;

public class Meteor : SpellBase_Projectile
{
    public Tile m_targetTile;

    #region Spell Callback Implementations
    public override void SpellPress()
    {
        // Lack of mana aborts the cast; an active cast or cooldown ignores the press.
        if (Wand.OutOfMana(m_manaCost))
        {
            AbortSpellCasting();
            return;
        }

        if (m_casting || m_cooldownActive)
            return;

        FetchTile();

        // No tile near the aim point means no cast starts.
        if (m_targetTile == null)
        {
            return;
        }

        m_casting = true;
        // Arc runs from 4 units above the tile down to it, with the midpoint halfway: a tile at
        // (0,0,0) gives (0,4,0), (0,2,0), (0,0,0).
        m_spellArcPoints[2] = m_targetTile.transform.position;
        m_spellArcPoints[0] = m_targetTile.transform.position + Vector3.up * 4f;
        m_spellArcPoints[1] = m_spellArcPoints[0] + (m_spellArcPoints[2] - m_spellArcPoints[0]) / 2;

        Wand.CalculateProjectileLine(m_spellArcPoints);
    }
    public override void SpellHold() { }
    public override void SpellRelease()
    {
        base.SpellRelease();
    }
    public override void AbortSpellCasting(bool discret=false)
    {
        base.AbortSpellCasting(discret);
    }
    #endregion

    void FetchTile()
    {
        // Checks a radius-1 sphere at the aim hit point on the tile layer and takes the first
        // result; the target is cleared first so a miss leaves it null.
        var hitInfo = Physics.OverlapSphere(m_player.Aim.CurrentHitPoint, 1f, Tile.TileMask);
        m_targetTile = null;
        if (hitInfo.Length > 0)
            m_targetTile = hitInfo[0].GetComponent<Tile>();
    }
}
