using System.Linq;
using System.Collections;

using Photon;
using UnityEngine;

using Assets.Scripts.Enums;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using Assets.Scripts.Player;
using Assets.Scripts.Controllers;
using Assets.Scripts.Interfaces;

/// <summary>
/// Tile-bound area effect spawned over the network. It tracks the tile's occupant, applies damage
/// by m_behaviour, and is destroyed only by the master client or when offline.
/// </summary>
[RequireComponent(typeof (PhotonView))]
public class AreaEffectHandler : PunBehaviour, IPauseObject, IEffectEmitter
{
	#region Inspector Members
	[Header("General")]
	public GameObject m_effectObject;
	public LayerMask m_hitMask;
	public Tile m_affectedTile;
	public Wielder m_target;

	[Header("Sound")]
	public AudioSource m_aoeAudioLoop;
	public AudioSource m_aoeAudioSource;
	public AudioClip[] m_audioClips;
	#endregion Inspector Members

	#region Properties
	/// <summary>
	/// Unity's Clamp checks the minimum first, so a time frame under 0.5 still gives 0.5. For
	/// example, 0.2 gives 0.5 and 3 gives 3.
	/// </summary>
	protected float DestroyTime => Mathf.Clamp(m_timeFrame, 0.5f, m_timeFrame);
	public bool IsPaused { get; set; }
	public bool HasDeployed { get; protected set; }
	public Tile_AreaEffect Spell { get; protected set; }
	public ParticleSystem[] Emitters { get; set; }
	#endregion Properties

	#region Variables
	protected PhotonView m_targetView;

	protected AreaOfEffectBehaviour m_behaviour;
	protected DamageType m_dmgType;
	protected Coroutine m_destroyCoroutine;
	protected float m_timeFrame;
	protected float m_startDmg;
	protected float m_dmgInflict;
	protected float m_maxDmgInflict;
	protected float m_dmgDealt;
	protected bool m_blockTeleport;
	protected bool m_dealDmg;
	protected bool m_destroyEffect;
	#endregion Variables

	#region MonoBehaviour Overhead
	protected virtual void OnEnable()
	{
		// These subscriptions mirror OnDisable. If SceneControl has no instance at enable time,
		// reset and end never destroy this effect.
		PauseController.OnMatchPaused += OnPause;

		if (PunSingleton<SceneControl>.Instance != null)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset += ManualDestroy;
			PunSingleton<SceneControl>.Instance.OnMatchEnd	 += ManualDestroy;
		}
	}
	protected virtual void OnDisable()
	{
		// A pending destroy coroutine is dropped here and does not resume if the object is
		// re-enabled.
		StopAllCoroutines();

		PauseController.OnMatchPaused -= OnPause;

		if (PunSingleton<SceneControl>.Instance != null)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset -= ManualDestroy;
			PunSingleton<SceneControl>.Instance.OnMatchEnd   -= ManualDestroy;
		}
	}
	protected virtual void OnDestroy()
	{
		StopAllCoroutines();

		// Releases the tile so later effects can occupy it, even when destruction skipped
		// DestroyAfterTime.
		if (m_affectedTile != null)
			m_affectedTile.SetEffectOccupied(false, this);

		if (!NetworkUtils.ConnectedToGame || photonView == null) return;
		
		if (photonView.isMine)
		{
			// Only the owning client may clear this view's buffered RPCs.
			PhotonNetwork.RemoveRPCs(photonView);
		}
	}
	#endregion MonoBehaviour Overhead

	#region Pause Functions
	public virtual void OnPause(bool pause)
	{
		IsPaused = pause;

		// Update the emitters based on how we wish to handle the pause event
		SetEmitterState(pause ? EmitterState.Pause : EmitterState.Play, m_effectObject);

		// Pausing drops the target so damage stops and teleport is restored. Unpausing re-acquires
		// whoever stands on the tile.
		if (pause)
		{
			// Unset our current target
			OnTargetLeft();
		}
		else
		{
			// Update our current target
			if (m_affectedTile != null &&
				m_affectedTile.IsOccupied)
			{
				OnTargetEnter();
			}
		}
	}
	#endregion Pause Functions

	#region Execution Functions
	/// <summary>
	/// instantiationData[0] is the creator's view ID and [1] is the tile's view ID. With fewer
	/// entries or an unresolved view, the effect stays uninitialized.
	/// </summary>
	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// View ID
		if (photonView.instantiationData != null &&
			photonView.instantiationData.Length > 1)
		{
			var creatorView = PhotonView.Find((int)photonView.instantiationData[0]);
			var tileView = PhotonView.Find((int)photonView.instantiationData[1]);

			if (creatorView == null || tileView == null)
				return;

			Initialize(creatorView.GetComponent<Tile_AreaEffect>(), tileView.GetComponent<Tile>());
		}
	}
	// Initialize our effect for a tile
	public virtual void Initialize(Tile_AreaEffect creator, Tile affectedTile)
	{
		if (creator == null || affectedTile == null)
		{
			ManualDestroy(); return;
		}

		Spell = creator;
		m_affectedTile = affectedTile;
		m_blockTeleport = creator.m_blockTeleport;

		m_affectedTile.SetEffectOccupied(true, this);

		// Grab values from our creator
		m_behaviour = creator.m_effectBehaviour;
		m_dmgType = creator.m_dmgType;
		m_timeFrame = creator.m_timeFrame;
		m_startDmg = creator.m_dmgInflict;
		m_dmgInflict = m_startDmg;
		m_maxDmgInflict = creator.m_maxDamageInflict;

		if (m_affectedTile.IsElevatorTile)
			transform.SetParent(m_affectedTile.transform);

		// Only Timed effects schedule their own end. The others live until ManualDestroy or a
		// match reset or end.
		if (m_behaviour == AreaOfEffectBehaviour.Timed)
		{
			LatentDestroyHandler(m_timeFrame, false);
		}

		// Activate our area of effect
		StartCoroutine(SetEffectActive(creator, true));
	}
	protected virtual void Update()
	{
		if (IsPaused || m_affectedTile == null)
			return;

		// No damage while the visuals are hidden, which covers the activation delay and
		// deactivation.
		if (m_effectObject != null && !m_effectObject.activeSelf)
			return;

		if (m_dealDmg && m_target != null)
		{
			// The per-second rate rises by 1 each second up to the maximum. With start 2 and max
			// 5, the rate reaches 5 after 3 s and each frame deals rate * deltaTime.
			if (m_dmgInflict < m_maxDmgInflict)
				m_dmgInflict += Time.deltaTime;
			else if (m_dmgInflict > m_maxDmgInflict)
				m_dmgInflict = m_maxDmgInflict;

			m_dmgDealt += m_dmgInflict * Time.deltaTime;
			m_target.TakeDamage(m_dmgType, m_dmgInflict * Time.deltaTime, Vector3.up);
		}
	}
	protected void SetTarget()
	{
		if (m_affectedTile.Occupant == null)
			return;

		m_targetView = m_affectedTile.Occupant;
		m_target = m_affectedTile.OccupantWielder;
	}
	// Target has ended affecting
	public virtual void OnTargetLeft()
	{
		// Unset our previous target
		if (m_target != null)
		{
			// Disable damage over time?
			if (m_dealDmg && m_target.Player != null)
			{
				m_target.Player.SfxHandler.AbortContinuousHit();
			}

			// Re-activate our teleportation
			if (m_blockTeleport)
				m_target.SetTeleportActive(true);
		}

		m_dealDmg = false;
		m_target = null;

		// Resets the ramp so the next target starts at the base rate.
		m_dmgInflict = m_startDmg;
	}
	// Target has begun to newly affect
	public virtual void OnTargetEnter()
	{
		// Check if we are a still alive or occupied
		if (m_affectedTile == null || !m_affectedTile.IsOccupied)
			return;

		// Update our target, if it has changed
		if (m_target != null &&
			m_target == m_affectedTile.OccupantWielder)
			return;

		// An unchanged occupant returns above, so teleport blocking and one-shot damage are not
		// applied twice.
		SetTarget();

		// Check if we were able to find our target or not
		if (m_target == null)
			return;

		// Verify the target
		if (m_target.CurrentTile != m_affectedTile)
		{
			// The occupant must actually stand on this tile.
			OnTargetLeft(); return;
		}

		// Verify that this entity can be affected
		if (NetworkUtils.ConnectedToGame &&
			!m_target.Owner.isLocal)
		{
			// Only the target owner's client applies effects, so damage is not dealt once per
			// client.
			return;
		}

		// Disable our teleportation
		if (m_blockTeleport)
			m_target.SetTeleportActive(false);

		// Affect the specific target
		switch (m_behaviour)
		{
			// Damage is dealt once on entry and counted only if TakeDamage accepts it.
			case AreaOfEffectBehaviour.OneShot:	 
			case AreaOfEffectBehaviour.Mine:
				// Check if we deal damage and try dealing it if have one possible
				if (m_dmgInflict > 0 &&
					m_target.TakeDamage(m_dmgType, m_dmgInflict, Vector3.up))
				{
					m_dmgDealt += m_dmgInflict;
				}
				break;
			// Enables the per-frame damage in Update.
			case AreaOfEffectBehaviour.Timed:
				// Activate our damage inflictions
				if (m_dmgInflict > 0)
				{
					m_dealDmg = true;
					PlaySound("acid_cloud_hit");
				}
				break;
		}
	}

	public virtual void ManualDestroy()
	{
		// Destroy this effect immediately
		LatentDestroyHandler(0.0f, false);
	}
	public virtual void ManualDeactivation()
	{
		// Hide this area of effect, but don't destroy it yet
		LatentDestroyHandler(0.0f, true);
	}

	/// <summary>
	/// Keeps one pending destroy coroutine, since rescheduling replaces it. stopAllCoroutines also
	/// kills activation and other coroutines.
	/// </summary>
	protected void LatentDestroyHandler(float waitTime, bool immediate = false, bool stopAllCoroutines = false)
	{
		if (stopAllCoroutines)
			StopAllCoroutines();
		else if (m_destroyCoroutine != null)
			StopCoroutine(m_destroyCoroutine);
		
		m_destroyCoroutine = StartCoroutine(DestroyAfterTime(waitTime, immediate));
	}
	#endregion Execution Functions

	// Destroy the area of effect after our desired time
	protected virtual IEnumerator DestroyAfterTime(float waitTime, bool immediate)
	{
		yield return new CustomWaitForSeconds(waitTime);

		// Un-target the tile
		OnTargetLeft();

		// If there are any damage to report, report them right before destroying the AoE
		if (m_dmgDealt > 0 && Spell != null)
		{
			// Fractions are truncated, so 7.9 is reported as 7.
			Spell.AddTotalDamage((int)m_dmgDealt);
		}

		if (m_affectedTile != null)
			m_affectedTile.SetEffectOccupied(false, this);

		float currentTime = 0;
		// The loop is detached from any elevator parent. It fades and is destroyed 2 s later.
		if (m_aoeAudioLoop != null && !immediate)
		{
			// Detach from parent (In-case we are parented to an elevator tile)
			m_aoeAudioLoop.transform.SetParent(null);

			// Stop all particles related to our area of effect
			SetEmitterState(EmitterState.Stop, m_effectObject);

			while (m_aoeAudioLoop != null && currentTime < 1.0f)
			{
				// Halving deltaTime stretches the fade to about 2 seconds.
				currentTime += Time.deltaTime / 2;
				m_aoeAudioLoop.volume = Mathf.Lerp(1, 0, currentTime);

				yield return null;
			}

			Destroy(m_aoeAudioLoop.gameObject, 2.0f);
		}
		
		// A short grace period lets stopped particles finish.
		if (!immediate)
			yield return new CustomWaitForSeconds(0.5f);

		if (gameObject == null)
			yield break;

		DestroyAreaEffect();
	}
	protected void DestroyAreaEffect()
	{
		// Only the master client or an offline game destroys the object. Other clients ask the
		// master.
		if (!NetworkUtils.ConnectedToGame ||
			PhotonNetwork.isMasterClient)
		{
			PunDestroyAreaEffect();
		}
		else
		{
			photonView.RPC("PunDestroyAreaEffect", PhotonTargets.MasterClient);
		}
	}
	[PunRPC]
	protected void PunDestroyAreaEffect()
	{
		// Several clients may request destruction, so only the first request acts.
		if (m_destroyEffect)
			return;

		m_destroyEffect = true;
		NetworkUtils.DestroyObject(photonView);
	}

	// Set our wielders pointing and teleportation state
	protected virtual void SetTeleportActive(bool enable)
	{
		// Teleport state is left alone during the countdown.
		if (CountdownHandler.Instance.IsCountdownActive)
			return;
		
		if (m_target != null)
		{
			m_target.SetTeleportActive(enable);
		}
		else if (m_affectedTile.IsOccupied &&
				 m_affectedTile.OccupantWielder != null)
		{
			m_affectedTile.OccupantWielder.SetTeleportActive(enable);
		}
	}

	// Some visuals and audio functions down below
	public void PlaySound(string name) => PlaySound(name, 1.0f);
	public void PlaySound(string name, float volume) => PlaySound(name, volume, 0.0f);
	public void PlaySound(string name, float volume, float destroyTime)
	{
		if (m_aoeAudioSource == null)
			return;

		var currentClip = m_aoeAudioSource.clip;
		// Requesting the clip already loaded restarts it from the beginning.
		if (currentClip?.name == name)
		{
			m_aoeAudioSource.Stop();
			m_aoeAudioSource.Play();
		}
		else
		{
			AudioClip anyClip = GetClip(name);
			if (anyClip != null)
			{
				m_aoeAudioSource.Stop();
				m_aoeAudioSource.clip = anyClip;
				m_aoeAudioSource.Play();
			}
		}

		// The source is detached and destroyed, so later PlaySound calls return early.
		if (destroyTime > 0.0f)
		{
			m_aoeAudioSource.transform.SetParent(null);
			Destroy(m_aoeAudioSource.gameObject, destroyTime);
		}
	}
	private AudioClip GetClip(string name)
	{
		// Invalid audio source or clip is empty
		if (m_audioClips == null ||
			m_audioClips.Length == 0)
		{
			return null;
		}

		// Browse for an audio clip in this source that meets the specification
		foreach (var anyClip in m_audioClips)
		{
			if (anyClip.name == name)
				return anyClip;
		}

		return null;
	}

	// Some basic emitter state function
	public void SetEmitterState(EmitterState newState, GameObject effectParent, bool refetchEmitters = false)
	{
		// Emitters is cached from the first parent seen. Pass refetchEmitters when using a
		// different parent.
		if (effectParent == null)
			return;

		// Check if we are forcibly refetching our emitters
		//  or if our emitters are yet to be initialized
		if (refetchEmitters ||
			Emitters == null ||
			Emitters.Length == 0)
		{
			Emitters = effectParent.GetComponentsInChildren<ParticleSystem>();
		}

		// Check if there are no emitters to play around with
		//  due to non-initialization
		if (Emitters == null ||
			Emitters.Length == 0)
		{
			// Change activation for the effectParent
			effectParent.SetActive(newState != EmitterState.Stop);

			return;
		}

		// Update the emitter state of our Emitters
		foreach (var anyEmitter in Emitters)
		{
			switch (newState)
			{
				case EmitterState.Play:  anyEmitter.Play();  break;
				case EmitterState.Pause: anyEmitter.Pause(); break;
				case EmitterState.Stop:  anyEmitter.Stop();  break;
			}
		}
	}

	// Set our effect objects
	protected virtual IEnumerator SetEffectActive(Tile_AreaEffect creator, bool enable)
	{
		// After the delay, anyone already standing on the tile is targeted.
		yield return new CustomWaitForSeconds(creator.m_effectActivationDelay);

		// Enable the area of effect
		if (m_effectObject != null)
			m_effectObject.SetActive(enable);

        // Check if someone is currently occupy our tile
        if (m_affectedTile != null &&
            m_affectedTile.IsOccupied)
        {
            OnTargetEnter();
        }
    }
}
