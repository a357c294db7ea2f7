/*
 * Places a summon as a tile area effect. On press it picks the highlighted tile for one-shot and
 * timed effects, or the wielder's current tile for mines. On release it drains energy, spawns the
 * effect and asks TileManager to occupy the tile. The result arrives in OnTileOccupiedChecked: on
 * success the previous effect is removed and the new one kept; on failure the energy is refunded,
 * the new effect removed and the previous one restored.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Tiles;
using UnityEngine;

public class SpellBase_Summon : Tile_AreaEffect
{
    [Header("Summon")]
    [SerializeField]
    private bool m_targetCaster;
    [SerializeField]
    private bool m_dualFire;
    [SerializeField]
    private int m_durability = 50;
    [SerializeField]
    private int m_projectileDamage = 10;
    /// <summary>
    /// Holds the handler that was active before this release, so the occupation callback can remove
    /// or restore it.
    /// </summary>
    private AreaEffectHandler m_previousEffect;
    public bool CanTargetCaster
    {
        get { return m_targetCaster; }
    }
    public bool CanDualFire
    {
        get { return m_dualFire; }
    }
    public int Durability
    {
        get { return m_durability; }
    }
    public int ProjectileDamage
    {
        get { return m_projectileDamage; }
    }
    public override string SpellDamage
    {
        get
        {
            return m_projectileDamage.ToString();
        }
    }
    #region Overrides

    protected override void OnPress()
    {
          
        Wielder.SetAnimationState(AnimationType.CastArea);
        switch (m_effectBehaviour)
        {
            case AreaOfEffectBehaviour.OneShot:
            case AreaOfEffectBehaviour.Timed:
                m_newTile = Wielder.HighlightedTile;
                break;
            case AreaOfEffectBehaviour.Mine:
                m_newTile = Wielder.CurrentTile;
                break;
        }      
    }

    protected override void OnRelease(bool forceRelease = false)
    {
        // Aborts when no tile was chosen or this effect is already enabled on it.
        if (m_newTile == null || m_newTile.GetEffectEnabled(this))
        {
            AbortSpellCasting();
            return;
        }
        m_previousEffect = m_activeEffectHandler;
        DrainEnergy();
        Tile currentTile = m_newTile;
        InstantiateAreaEffect();
        // The tile is claimed with the new handler's Photon view, or with this spell's view when
        // there is no handler.
        PunSingleton<TileManager>.Instance?.OccupyTile(currentTile, true, m_activeEffectHandler?.photonView ?? photonView, OnTileOccupiedChecked);
        m_player.ResetHighlightedTile();
    }

    private void OnTileOccupiedChecked(Tile tile, bool sucessfullyOccupied)
    {
        if (sucessfullyOccupied)
        {
            // RemoveActiveEffect acts on m_activeEffectHandler, so the previous handler is swapped
            // in briefly to remove it, and then the new one is put back.
            AreaEffectHandler temp = m_activeEffectHandler;
            m_activeEffectHandler = m_previousEffect;
            RemoveActiveEffect(false);
            m_activeEffectHandler = temp;
        }
        else
        {
            GainEnergy(GetCastCost());
            RemoveActiveEffect(false);
            m_activeEffectHandler = m_previousEffect;
        }
    }

    public override bool CanCast()
    {
        // Casting also needs a highlighted tile that no wielder occupies.
        return !m_casting && m_player.HighlightedTile != null && m_player.HighlightedTile.OccupantWielder == null;
    }

    public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
    {
        // A back-button abort leaves the cast state untouched.
        if (backButtonForce) return;
        m_casting = false;

        SetHoldEffectActive(false);
        m_newTile = null;
    }

    #endregion
}
