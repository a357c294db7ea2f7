/*
 * Casts a tile-targeted area spell in one of three modes. OneShot and Timed target the highlighted
 * tile, while Mine records the wielder's own tile and spawns only after the wielder leaves it.
 * OnPress stores the tile in m_newTile. OnRelease removes the previous effect, pays energy and
 * spawns an AreaEffectHandler over the network, keeping it in m_activeEffectHandler for the next
 * RemoveActiveEffect.
 */
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using UnityEngine;

public class Tile_AreaEffect : SpellBase_Tile
{
	[Header("Area of Effect")]
	public AreaOfEffectBehaviour m_effectBehaviour;

	public DamageType m_dmgType;

	public float m_effectActivationDelay;

	public float m_timeFrame;

	public int m_dmgInflict;

	public int m_maxDamageInflict;

	public bool m_blockTeleport;

	public AreaEffectHandler m_activeEffectHandler;
	/// <summary>
	/// Curse of the Undead defers to the base text. Acid Cloud shows a per-second range, so 2 and 5
	/// give "2-5/s". Any other spell shows m_dmgInflict alone.
	/// </summary>
	public override string SpellDamage
	{
		get
		{
			if (Type == Spell.Spell_CurseOfTheUndead)
			{
				return base.SpellDamage;
			}
			return (((Type != Spell.Spell_AcidCloud) ? m_dmgInflict.ToString() : string.Format("{0}-{1}/s", m_dmgInflict, m_maxDamageInflict)));
		}
	}

	public override void OnSpellSelect()
	{
		if (m_player != null)
		{
			PunSingleton<TileManager>.Instance?.SetMaterial(1);
		}
		base.OnSpellSelect();
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		base.OnPhotonInstantiate(info);
		GameObject obj = NetworkUtils.Instantiate(Path, Vector3.zero, Quaternion.identity);
		PhotonNetwork.Destroy(obj);
	}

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

	/// <summary>
	/// A tile that already has this effect enabled aborts the cast before energy is drained.
	/// RemoveActiveEffect is called with includeAll false here, so an earlier effect of a
	/// default-type spell keeps running.
	/// </summary>
	protected override void OnRelease(bool forceRelease = false)
	{
		if (m_newTile?.GetEffectEnabled(this) == true)
		{
			AbortSpellCasting();
			return;
		}
		m_player?.ResetHighlightedTile();
		RemoveActiveEffect();
		PlaySfx();
		DrainEnergy();
		switch (m_effectBehaviour)
		{
		case AreaOfEffectBehaviour.OneShot:
		case AreaOfEffectBehaviour.Timed:
			InstantiateAreaEffect();
			break;
		case AreaOfEffectBehaviour.Mine:
			StartCoroutine(WaitForTeleport());
			break;
		}
	}

	protected override void OnHold()
	{
		if (null == Wielder.HighlightedTile)
		{
			AbortSpellCasting();
		}
		else
		{
			SetHoldEffectActive(enable: true);
		}
	}

	/// <summary>
	/// m_casting is cleared before the wait, so the cast has already ended while the code waits for
	/// the wielder to leave the recorded tile.
	/// </summary>
	private IEnumerator WaitForTeleport()
	{
		m_casting = false;
		while (Wielder.CurrentTile == m_newTile)
		{
			yield return null;
		}
		InstantiateAreaEffect();
	}

	protected void InstantiateAreaEffect()
	{
		// With no recorded tile, the highlighted tile is taken and the method re-entered once.
		// With neither, nothing is spawned.
		if (!m_newTile)
		{
			if ((bool)Wielder && (bool)Wielder.HighlightedTile)
			{
				m_newTile = Wielder.HighlightedTile;
				InstantiateAreaEffect();
			}
			return;
		}
		object[] data = new object[2] { photonView.viewID, m_newTile.photonView.viewID };
		m_activeEffectHandler = NetworkUtils.Instantiate(Path, m_newTile.transform.position, Quaternion.identity, 0, data).GetComponent<AreaEffectHandler>();
		if (!NetworkUtils.ConnectedToGame)
		{
			m_activeEffectHandler.Initialize(this, m_newTile);
		}
		SetHoldEffectActive(enable: false);
		m_casting = false;
		m_newTile = null;
	}

	public override bool CanCast()
	{
		switch (m_effectBehaviour)
		{
		case AreaOfEffectBehaviour.OneShot:
		case AreaOfEffectBehaviour.Timed:
			return base.CanCast();
		case AreaOfEffectBehaviour.Mine:
			return m_player.Movement.GetCurrentTile() != m_newTile && base.CanCast();
		}
		return false;
	}

	public void RemoveActiveEffect(bool includeAll = false)
	{
		if (!(m_activeEffectHandler == null))
		{
			switch (Type)
			{
			// Summoned effects are ended by hitting their turret with 2000 damage. Soil Spikes and
			// Curse of the Undead are deactivated only while not yet deployed, and anything else
			// only when includeAll is true.
			case Spell.Spell_StoneDemon:
			case Spell.Spell_Oxymora:
				(m_activeEffectHandler as Summoned)?.m_turret?.OnHit(2000f);
				break;
			case Spell.Spell_SoilSpikes:
			case Spell.Spell_CurseOfTheUndead:
				if (!m_activeEffectHandler.HasDeployed)
				{
					m_activeEffectHandler.ManualDeactivation();
				}
				break;
			default:
				if (includeAll)
				{
					m_activeEffectHandler.ManualDeactivation();
				}
				break;
			}
		}
	}
}
