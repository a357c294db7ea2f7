using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// This spell will withhold the target from teleporting.
/// The target can be any chosen object with a photon view; wielders or summons.
/// </summary>
public class PetrifyingPrison : AreaEffectHandler
{

	/// <summary>
	/// The prison object shown while the effect is active; if left unassigned it is looked up
	/// during Initialize.
	/// </summary>
	[Header("Prison")]
	public Prison m_prison;

	private Summoned m_targetSummoned;

	public override void Initialize(Tile_AreaEffect spell, Tile affectedTile)
	{
		if (spell == null || affectedTile == null)
		{
			ManualDestroy();
			return;
		}

		Spell = spell;
		m_affectedTile = affectedTile;
		m_blockTeleport = spell.m_blockTeleport;

		m_affectedTile.SetEffectOccupied(true, this);

		m_behaviour = spell.m_effectBehaviour;
		m_timeFrame = spell.m_timeFrame;

		m_dmgInflict = spell.m_dmgInflict;

		if (m_affectedTile.IsElevatorTile)
			transform.SetParent(m_affectedTile.transform);

		if (m_timeFrame > 0f)
			LatentDestroyHandler(m_timeFrame);

		StartCoroutine(SetEffectActive(spell, true));

		// The activation coroutine above runs only up to its first wait, so assigning m_prison
		// here still happens before SetEffectActive uses it.
		if (m_prison == null)
			m_prison = m_effectObject != null ? m_effectObject.GetComponent<Prison>() : gameObject.GetComponentInChildren<Prison>();

		// A target already standing on the tile raises no enter event, so it is imprisoned here
		// straight away.
		if (m_affectedTile != null && m_affectedTile.IsOccupied)
			OnTargetEnter();
	}

	/// <summary>
	/// Activated the spell after the customized amount of time has passed
	/// Activates the prison object
	/// </summary>
	/// <param name="enable">If we're enabling or disabling the effect</param>
	/// <returns>True or false</returns>
	protected override IEnumerator SetEffectActive(Tile_AreaEffect creator, bool enable)
	{
		PlaySound("prison_place");

		yield return new CustomWaitForSeconds(creator.m_effectActivationDelay);

		if (m_prison != null)
			m_prison.SetPrisonActive(true);
	}

	/// <summary>
	/// Called when a target enters the area effected
	/// </summary>
	public override void OnTargetEnter()
	{
		if (m_affectedTile == null || !m_affectedTile.IsOccupied)
			return;

		m_target = m_affectedTile.OccupantWielder;
		if (m_target == null)
		{
			//Check for summon
			if (m_affectedTile.IsEffectActive)
			{
				//Get all handlers in the effect list
				if (m_affectedTile.m_activeEffectHandlers.Exists(aoe => aoe.Spell is SpellBase_Summon))
				{
					//Look for summoned
					m_targetSummoned = m_affectedTile.m_activeEffectHandlers.Find(aoe => aoe is Summoned) as Summoned;
					// A summon has no teleport to block; the prison instead stops it from shooting
					// and rotating.
					if (m_targetSummoned != null)
						m_targetSummoned.SetPrisonActive(true);
				}
			}

			// When the tile holds no wielder, the teleport block below never applies.
			return;
		}

		//If we're not the local wielder then don't call this
		if (NetworkUtils.ConnectedToGame && !m_target.Owner.isLocal)
			return;

		// Only the client that owns the wielder changes its teleport state; other clients rely on
		// that owner.
		if (m_blockTeleport)
			m_target.SetTeleportActive(false);
	}

	/// <summary>
	/// Called when a target has left the area effect
	/// </summary>
	public override void OnTargetLeft()
	{
		if (m_target != null)
		{
			if (m_dealDmg && m_target.Player != null)
				m_target.Player.SfxHandler.AbortContinuousHit();

			SetTeleportActive(true);
		}

		if (m_targetSummoned != null)
			m_targetSummoned.SetPrisonActive(false);

		m_dealDmg = false;
		m_target = null;
		m_dmgInflict = m_startDmg;
	}

	/// <summary>
	/// Destroys this area effect after customized amount of time
	/// </summary>
	/// <param name="waitTime">How long we wait until destroying this gameobject</param>
	/// <returns>Waits for seconds</returns>
	protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate)
	{
		yield return new CustomWaitForSeconds(waitTime);

		// Without a prison object there is nothing to dissolve, so the loop is skipped and the
		// tile is freed at once.
		if (m_prison == null)
		{
			m_affectedTile.SetEffectOccupied(false, this);
			immediate = true;
		}

		if (m_targetSummoned != null)
			m_targetSummoned.SetPrisonActive(false);

		// Runs at most once, because immediate is set to true at the end of the body.
		while (!immediate)
		{
			PlaySound("prison_remove");

			m_prison.SetPrisonActive(false);

			yield return new CustomWaitForSeconds(m_prison.m_dissolveTime);

			m_prison.gameObject.SetActive(false);

			SetTeleportActive(true);

			// The wait lasts the rest of the removal sound, e.g. a 2s clip with a 0.5s dissolve
			// waits a further 1.5s.
			yield return new CustomWaitForSeconds(m_aoeAudioSource.clip.length - m_prison.m_dissolveTime);

			immediate = true;
		}

		SetTeleportActive(true);

		m_affectedTile.SetEffectOccupied(false, this);
		DestroyAreaEffect();
	}
}
