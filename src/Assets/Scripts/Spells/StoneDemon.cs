using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.Tiles;
using UnityEngine;
using System.Collections;
using Random = System.Random;

public class StoneDemon : Summoned
{
	private Transform m_targetTf;
	private Vector3 m_localStartPos;

	private float m_animSpeed = 0.85f;

	protected override void OnEnable()
	{
		base.OnEnable();

		// m_turret must be a TurretDemon, since the cast result is used directly to build the
		// handler.
		TileManager.OnTilesUpdated += (m_turret as TurretDemon).UpdateTarget;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Unsubscribes with the same cast so the static event drops its handler when the demon is
		// disabled.
		TileManager.OnTilesUpdated -= (m_turret as TurretDemon).UpdateTarget;
	}

	/// <summary>
	/// Left empty: the demon sends nothing beyond the base Summoned fields.
	/// </summary>
	protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
	{

	}

	protected override void Start()
	{
		base.Start();

		PlaySound("stone_demon_place");

		// On an elevator tile, or with no rigidbody, the local position is stored so the bob
		// follows the parent tile; otherwise world position is used for MovePosition.
		m_localStartPos = m_rigidBody == null || m_affectedTile.IsElevatorTile ? m_turret.transform.localPosition : m_turret.transform.position;
	}

	protected override void Update()
	{
		// While paused or being destroyed, base Update, bobbing and rotation all stop.
		if (IsPaused || m_destroy)
			return;

		base.Update();

		Animate();
		Rotate();
	}

	/// <summary>
	/// Dissolves the head or the "mask" of the demon over a specified amount of time
	/// </summary>
	/// <param name="show">If we're making the mask appear or disappearing</param>
	/// <returns>Yield for x frames or seconds</returns>
	protected override IEnumerator ShowHead(bool show)
	{
		if (m_dissolveRenderers == null || m_dissolveRenderers.Length == 0)
			yield break;

		// Dissolve power runs from -0.5 to 1 to show and back to hide; t reaches 1 after
		// m_dissolveTime seconds.
		float startValue = show ? -0.5f : 1f;
		float endValue = show ? 1f : -0.5f;

		float currentTime = 0f,
			t = 0f;

		while (t < 1f)
		{
			currentTime += Time.deltaTime;
			t = currentTime / m_dissolveTime;

			//Only animate the first renderer if we're showing the mask
			//This is because the first dissolve renderer is the mask and the second(s) are the body
			if (show)
				m_dissolveRenderers[0].material.SetFloat("_DissolvePower", Mathf.Lerp(startValue, endValue, t));
			else
			{
				//We animate all of the renderers when the demon is destroyed
				foreach (Renderer renderer in m_dissolveRenderers)
				{
					if (renderer == null)
						continue;

					renderer.material.SetFloat("_DissolvePower", Mathf.Lerp(startValue, endValue, t));
				}
			}
			yield return null;
		}
	}

	protected override void Rotate()
	{
		//Pass right through if we're the master or we dont have anything network connected to us
		if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
		{
			//Case for prison petrification
			if (IsPrisonActive)
			{
				// While imprisoned, the turret spins at m_rotationSpeed degrees per second instead
				// of tracking a target.
				m_turret.transform.Rotate(Vector3.up, Time.deltaTime * m_rotationSpeed, Space.Self);

				//If were the last one on the tile, we deactivate
				if (m_affectedTile.m_activeEffectHandlers.Count < 2) //Counts us and the prison
				{
					SetPrisonActive(false);
				}
			}
			else
			{
				RotateTowardTarget();
			}
			//Always send our rotation though
			m_networkTurretRotation = m_turret.transform.rotation;

		}else if(m_turret != null)
		{
			// Remote clients ease toward the last received rotation instead of snapping to it.
			m_turret.transform.rotation = Quaternion.Lerp(m_turret.transform.rotation, m_networkTurretRotation, Time.deltaTime * 12f);
		}
	}

	/// <summary>
	/// Rotates the demon to face the closest wielder to this tile
	/// If player is on the tile, rotate to face them
	/// </summary>
	private void RotateTowardTarget()
	{
		if ((m_turret as TurretDemon).TargetTf == null)
			return;

		Vector3 direction = (m_turret as TurretDemon).TargetTf.position - transform.position;
		// Zeroing y keeps the turret turning only around the vertical axis.
		direction.y = 0;

		if (m_rigidBody != null && !m_affectedTile.IsElevatorTile)
			m_rigidBody.rotation = Quaternion.RotateTowards(m_rigidBody.rotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * m_rotationSpeed);
		else if (m_turret != null)
			m_turret.transform.rotation = Quaternion.RotateTowards(m_turret.transform.rotation, Quaternion.LookRotation(direction, m_affectedTile.transform.up), Time.deltaTime * m_rotationSpeed);
	}

	/// <summary>
	/// Animates the demon by moving it up and down
	/// </summary>
	private void Animate()
	{
		if (gameObject == null || this == null)
			return;

		// The bob is ±0.05 units with a period of about 7.4s (2π / 0.85).
		float y = Mathf.Sin(Time.time * m_animSpeed) * .05f;

		if(m_rigidBody != null && m_affectedTile != null && !m_affectedTile.IsElevatorTile)
			m_rigidBody.MovePosition(m_localStartPos + new Vector3(0f, y, 0f));
		else
			m_turret.transform.localPosition = m_localStartPos + new Vector3(0f, y, 0f);
	}

	/// <summary>
	/// Initializes this AOE Effect
	/// </summary>
	/// <param name="spell">Tile_Spell creator object</param>
	/// <param name="affectedTile">The tile that was forced to become an effected tile</param>
	public override void Initialize(Tile_AreaEffect spell, Tile affectedTile)
	{
		if (spell == null || affectedTile == null)
		{
			ManualDestroy();
			return;
		}

		m_affectedTile = affectedTile;
		m_affectedTile.SetEffectOccupied(true, this);

		if(spell != null)
		{
			Spell = spell;

			m_behaviour = spell.m_effectBehaviour;
			m_dmgType = spell.m_dmgType;
			m_timeFrame = spell.m_timeFrame;

			m_startDmg = spell.m_dmgInflict;
			m_dmgInflict = m_startDmg;
			m_maxDmgInflict = spell.m_maxDamageInflict;
			m_blockTeleport = spell.m_blockTeleport;

			SpellBase_Summon summonSpell = spell as SpellBase_Summon;
			if (summonSpell != null)
			{
				m_turret.m_spellDmg = summonSpell.ProjectileDamage;
				Durability = summonSpell.Durability;
				m_startDurability = Durability;
			}
		}
		if (m_affectedTile.IsElevatorTile)
		{
			transform.SetParent(m_affectedTile.transform);
			// After parenting to the elevator, the demon sits at the tile's origin.
			transform.localPosition = Vector3.zero;
		}

		if (m_timeFrame > 0f)
			LatentDestroyHandler(m_timeFrame);

		(m_turret as TurretDemon).SetSpellVariables();
		StartCoroutine(SetEffectActive(spell, true));

		HasDeployed = true;
	}
}
