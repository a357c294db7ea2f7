/*
 * Abstract networked base for the spells a wand can hold. It keeps inspector settings for cost,
 * charge time and effects, and turns press, hold and release input into calls to the subclass's
 * OnPress, OnHold and OnRelease. SpellPress checks CanCast and the wand's energy, then sets
 * m_casting. When m_castTime is positive it starts a charge timer that marks the spell ready and
 * can release it automatically. SpellHold and SpellRelease act only while casting and outside
 * cooldown. Costs come out of the wielder's health or mana, and effects and sounds go through
 * Photon RPCs when connected or run locally otherwise.
 */
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Spells.Utils;
using Assets.Scripts.Wand;
using Assets.Scripts.WandsInput.Haptics;
using I2.Loc;
using UnityEngine;

namespace Assets.Scripts.Spells
{
	/// <summary>
	/// Base class from which all spells derive
	/// </summary>
	[RequireComponent(typeof (PhotonView))]
	public abstract class SpellBase : Photon.PunBehaviour
	{
		#region Inspector Fields
		[Header("General")]
		[SerializeField]
		private Spell m_type;

		[SerializeField]
		private ReticleType m_reticleType;
		
		[SerializeField]
		private RelicType m_relicType;

		public AudioClip m_selectSound;

		[SerializeField]
		protected HapticsData m_spellPressHaptics;

		[SerializeField]
		protected HapticsData m_spellReleaseHaptics;

		[Header("Cost")]
		[SerializeField]
		protected CostType m_costType;

		/// <summary>
		/// Base cost before GetCastCost applies any armor scaling.
		/// </summary>
		[SerializeField]
		private int m_castCost;

		[Header("Initialization")]
		public CastEffectorBase m_castEffector;
		public WandChargeEffect m_wandChargeEffect;
		public AudioSource m_initAudioSource;
		/// <summary>
		/// Seconds of charging before the spell is ready; zero or less makes it ready straight
		/// after OnPress.
		/// </summary>
		public float m_castTime;
		/// <summary>
		/// When set, releasing before the charge completes aborts the cast instead of firing.
		/// </summary>
		public bool m_blockUntilCharged;
		/// <summary>
		/// When set, a completed charge releases the spell by itself as a forced release.
		/// </summary>
		public bool m_autoFire;
		#endregion

		[HideInInspector]
		public PlayerControl m_player;

		/// <summary>
		/// Set by SpellPress; gates hold, release and PrepareFire, and makes CanCast return false.
		/// </summary>
		protected bool m_casting;
		protected bool m_locked;
		protected bool m_cooldownActive;
		/// <summary>
		/// Set by PrepareFire and cleared on every release that gets past the early checks.
		/// </summary>
		protected bool m_readyToFire;
		/// <summary>
		/// Handle to the pending charge timer, so a new press or a release can stop it.
		/// </summary>
		protected Coroutine m_prepFireCoroutine;

		private WandController m_wand;
		/// <summary>
		/// Built once from m_castTime on first use and reused for every later charge.
		/// </summary>
		private WaitForSeconds m_prepWait;

		#region Public Properties
		/// <summary>
		/// Incremented once each time this spell is network-instantiated.
		/// </summary>
		public int TimesPicked { get; private set; }
		public int TimesUsed { get; private set; }
		public int TotalDamageDealt { get; private set; }
		public virtual Spell Type { get { return m_type; } }
		public Wielder Wielder { get { return Wand != null ? Wand.Wielder : null; } }
		public WandController Wand
		{
			get
			{
				// Looked up in the parents only while still null, then cached.
				if (m_wand == null)
				{
					m_wand = GetComponentInParent<WandController>();
				}
				return m_wand;
			}
		}
		public CostType CostType { get { return m_costType; } }
		public virtual bool IsActive { get { return m_casting; } }
		public virtual bool TapHold { get { return true; } }
		/// <summary>
		/// An enum value named Spell_X gives the term "Spells/Names/X".
		/// </summary>
		public string NameTerm { get { return string.Format("Spells/Names/{0}", Type.ToString().Replace("Spell_", string.Empty)); } }
		public string DescriptionTerm { get { return string.Format("Spells/Description/{0}", Type.ToString().Replace("Spell_", string.Empty)); } }
		public ReticleType ReticleType { get { return m_reticleType; } }
		public virtual string CastCost { get { return GetCastCost().ToString(); } }
		public virtual string SpellDamage { get { return "N/A"; } }

		/// <summary>
		/// Uses the wand's mask when there is a wand, else a fixed set of layers.
		/// </summary>
		public LayerMask HitMask { get { return Wand != null ? Wand.m_hitMask : GetManualHitMask(); } }
		#endregion

		#region Protected Properties
		protected virtual string Path { get { return Type.ToString().Replace("Spell_", string.Empty); } }
		#endregion

		#region Engine Methods
		protected virtual void OnEnable() {}

		protected virtual void OnDisable()
		{
			// Stops any pending Invoke calls on this behaviour.
			CancelInvoke();
		}

		protected virtual void OnDestroy()
		{
			CancelInvoke();
			// Only the owning client, and only while connected, clears this view's buffered RPCs
			// so they are not replayed for a destroyed object.
			if (NetworkUtils.ConnectedToGame && photonView != null && photonView.isMine)
			{
				PhotonNetwork.RemoveRPCs(photonView);
			}
		}

		public override void OnPhotonInstantiate (PhotonMessageInfo info)
		{
			// Instantiation data holds the parent's view ID at index 0 and the index for
			// Initialize at index 1; with no such parent the spell destroys itself.
			var photonView = PhotonView.Find((int)this.photonView.instantiationData[0]);
			if (photonView == null)
			{
				Destroy(gameObject);
				return;	
			}
			transform.SetParent(PhotonView.Find((int)this.photonView.instantiationData[0]).transform);
			transform.localPosition = Vector3.zero;
			Initialize((int)this.photonView.instantiationData[1]);
			TimesPicked++;
		}
		
		#endregion

		public void Initialize(int index)
		{
			// Player stays null when the spell has no wielder.
			m_player = Wielder != null ? Wielder.Player : null;
		}

		#region Spell Implementation
		protected abstract void OnPress();
		protected abstract void OnHold();
		protected abstract void OnRelease(bool forceRelease = false);

		public abstract void AbortSpellCasting(bool discret, bool backButtonForce = false);
		#endregion

		#region Default Behavior
		protected virtual void Start()
		{
			if (m_castEffector != null)
			{
				// Gives the cast effector the same wand this spell resolved.
				m_castEffector.Wand = Wand;
			}
		}

		/// <summary>
		/// Gets the cost of the spell depending on the cost type
		/// </summary>
		public virtual int GetCastCost()
		{
			// A health cost with armor active is scaled and rounded, e.g. cost 20 with deflect
			// value 0.5 gives 10.
			if (m_costType == CostType.Health && Wielder != null && Wielder.IsArmorActive)
			{
				return Mathf.RoundToInt(m_castCost * Wand.Armor.DeflectValue);
			}
			return m_castCost;
		}

		public virtual void SpellPress()
		{
			// Failure goes through the no-argument abort, which also cancels haptics.
			if (!CanCast() || Wand.OutOfEnergy(GetCastCost(), m_costType))
			{
				AbortSpellCasting();
				return;
			}
			
			m_casting = true;

			if (m_castTime > 0)
			{
				if (m_prepFireCoroutine != null)
				{
					// Stops a timer left from an earlier press so it cannot mark this cast ready
					// early.
					StopCoroutine(m_prepFireCoroutine);
				}
				m_prepFireCoroutine = StartCoroutine(PrepareFireDelayed());
			}
			
			if (m_spellPressHaptics != null)
			{
				if (m_castEffector != null)
				{
					// Press haptics last as long as the charge when a cast effector is present.
					m_spellPressHaptics.Time = m_castTime;
				}
				GameControl.Instance.Platform.TriggerHaptics(m_spellPressHaptics, true);
			}

			OnPress();

			// With no charge time the spell is ready right after OnPress, and with m_autoFire it
			// releases in this same call.
			if (m_castTime <= 0)
			{
				PrepareFire();
			}
		}
		
		public virtual void SpellHold()
		{
			if (!m_casting || m_cooldownActive)
			{
				return;
			}
			// Hold effect is updated before the subclass's hold logic.
			UpdateHoldEffect();
			OnHold();
		}

		public virtual void SpellRelease(bool forceRelease = false)
		{
			if (!m_casting || m_cooldownActive)
			{
				return;
			}
			
			//Handle charging effect on release
			if (m_castTime > 0)
			{
				// An early release of a charge-blocked spell aborts rather than firing.
				if (m_blockUntilCharged && !m_readyToFire)
				{
					AbortSpellCasting();
					return;
				}

				if (m_prepFireCoroutine != null)
				{
					// Stops the timer so it cannot mark the spell ready or auto-fire after
					// release.
					StopCoroutine(m_prepFireCoroutine);
				}
			}
			
			m_readyToFire = false;
			
			GameControl.Instance.Platform.TriggerHaptics(m_spellReleaseHaptics, true);

			OnRelease(forceRelease);
			// Wielder's mana-used record is refreshed after the subclass has released.
			Wielder.UpdatePlayerPropertyManaUsed();
		}
		
		/// <summary>
		/// Moves the charge and cast effects back under the spell, undoing the re-parenting done in
		/// SetHoldEffectActive.
		/// </summary>
		public virtual void ResetSpellEffectors()
		{
			if (m_wandChargeEffect != null)
			{
				m_wandChargeEffect.SetWandParent(transform);
			}
			if (m_castEffector != null)
			{
				m_castEffector.transform.SetParent(transform);
			}
		}

		public virtual void AbortSpellCasting()
		{
			// Cancels haptics, runs the subclass abort with discret false, then refreshes mana
			// used.
			GameControl.Instance.Platform.CancelHaptics();
			AbortSpellCasting(false);
			Wielder.UpdatePlayerPropertyManaUsed();
		}

		public virtual bool CanCast()
		{
			return !m_casting;
		}
		#endregion
		
		#region Spell Events
		public virtual void OnSpellSelect()
		{
			m_player.Aim.SetAimReticle(ReticleType);
		}

		public virtual void OnSpellChange() {}
		#endregion

		#region Energy and Cost Handling
		
		public virtual bool DrainEnergy()
		{
			return DrainEnergy(GetCastCost());
		}

		public virtual bool DrainEnergy(int cost)
		{
			// Returns false with no wand or, when connected, on clients that do not own the view,
			// so only the owner changes stats.
			if (Wand == null)
			{
				return false;
			}

			if (NetworkUtils.ConnectedToGame && !photonView.owner.isLocal)
			{
				return false;
			}

			// A cost type other than Health or Mana changes nothing yet still returns true.
			switch (m_costType)
			{
				case CostType.Health:
					Wand.Wielder.UpdateHP(-cost);
					break;
				case CostType.Mana:
					Wand.Wielder.ChangeMana(-cost, false);
					break;
			}
			return true;
		}

		public virtual bool GainEnergy()
		{
			return GainEnergy(GetCastCost());
		}

		public virtual bool GainEnergy(int energy)
		{
			// For mana the mana-used counter is lowered first, then DrainEnergy gets the negated
			// amount, so gaining 15 adds 15 health or mana.
			if (m_costType == CostType.Mana)
			{
				Wand.Wielder.ChangeManaUsed(-energy);
			}
			return DrainEnergy(-energy);
		}
		#endregion
		
		#region Effects
		protected void SetHoldEffectActive(bool enable)
		{
			// The charge effect is toggled only when it sits away from the spell and its state
			// differs, and the change is synced over the network.
			if (m_wandChargeEffect != null && m_wandChargeEffect.transform.parent != transform && m_wandChargeEffect.IsActive != enable)
			{
				SetWandChargeEffectActive(enable);
			}
			if (m_castEffector != null)
			{
				if (enable)
				{
					// Ground effectors are placed at the player's position; others are moved once
					// onto the aim pivot at the wand tip.
					if (m_castEffector is CastEffectorGround)
					{
						m_castEffector.transform.position = m_player.Movement.GetPlayerPosition();
					}
					else if (m_castEffector.transform.parent != m_player.Aim.AimPivotTransform)
					{
						m_castEffector.transform.SetParent(m_player.Aim.AimPivotTransform);
						m_castEffector.transform.position = Wand.GetTipPosition(0f);
					}
				}
				m_castEffector.transform.localRotation = Quaternion.identity;
				m_castEffector.SetActive(enable, m_castTime);
			}
		}

		protected virtual void UpdateHoldEffect()
		{
			if (m_castEffector != null)
			{
				m_castEffector.UpdateEffect(m_castTime);
			}
		}
		
		/// <summary>
		/// Casting is checked before and after the wait, so a cast that ends during the charge
		/// never becomes ready.
		/// </summary>
		protected IEnumerator PrepareFireDelayed()
		{
			if (!m_casting)
			{
				yield break;
			}
			if (m_prepWait == null)
			{
				m_prepWait = new WaitForSeconds(m_castTime);
			}
			yield return m_prepWait;
			if (!m_casting)
			{
				yield break;
			}
			PrepareFire();
			// Handle is cleared only when the timer completes.
			m_prepFireCoroutine = null;
		}

		private void PrepareFire()
		{
			if (!m_casting)
			{
				return;
			}
			m_readyToFire = true;
			if (m_autoFire)
			{
				SpellRelease(true);
			}
		}

		protected void SetWandChargeEffectActive(bool enable, bool networkSync = true)
		{
			if (networkSync && NetworkUtils.ConnectedToGame)
			{
				// PhotonTargets.All includes this client, so the local effect is applied by the
				// RPC too.
				photonView.RPC("PunSetWandChargeEffectActive", PhotonTargets.All, enable);
			}
			else
			{
				PunSetWandChargeEffectActive(enable);
			}
		}

		[PunRPC]
		protected void PunSetWandChargeEffectActive(bool enable)
		{
			if (m_wandChargeEffect == null)
			{
				return;
			}
			m_wandChargeEffect.SetEffectActive(enable);
		}
		#endregion

		#region Total Damage Handling
		public void SetTotalDamage(int value)
		{
			TotalDamageDealt = value;
		}

		public virtual void AddTotalDamage(int value)
		{
			if (photonView == null || photonView.owner == null)
			{
				return;
			}
			if (NetworkUtils.ConnectedToGame && photonView.owner.isLocal)
			{
				return;
			}
			TotalDamageDealt += value;
		}
		#endregion

		#region SFX Handling
		public void PlaySfx()
		{
			PlaySfx(Vector3.zero);
		}

		/// <summary>
		/// With playUnique a sound already playing is left alone; networked plays go by RPC to
		/// every client.
		/// </summary>
		protected void PlaySfx(Vector3 position, bool playUnique = false, bool networked = true)
		{
			if (m_initAudioSource == null || m_initAudioSource.clip == null)
			{
				return;
			}
			if (playUnique && m_initAudioSource.isPlaying)
			{
				return;
			}
			if (networked && NetworkUtils.ConnectedToGame)
			{
				photonView.RPC("PunPlaySfx", PhotonTargets.All, position);
			}
			else
			{
				PunPlaySfx(position);
			}
		}

		[PunRPC]
		protected void PunPlaySfx(Vector3 position)
		{
			if (m_initAudioSource == null || m_initAudioSource.clip == null)
			{
				return;
			}

			m_initAudioSource.Stop();
			// A zero position puts the source at its parent's origin; any other value is a world
			// position.
			if (position == Vector3.zero)
			{
				m_initAudioSource.transform.localPosition = position;
			}
			else
			{
				m_initAudioSource.transform.position = position;
			}
			m_initAudioSource.Play();
		}
		#endregion

		#region Other
		
		protected void SpawnEffect(string effectName)
		{
			// Spawns at the player's position.
			SpawnEffect(effectName, m_player.Movement.GetPlayerPosition());
		}

		protected void SpawnEffect(string effectName, Vector3 spawnPosition, params object[] data)
		{
			// Network-instantiated in group 0 with the given extra data.
			NetworkUtils.Instantiate(effectName, spawnPosition, Quaternion.identity, 0, data);
		}
		#endregion

		#region Utilities
		private LayerMask GetManualHitMask()
		{
			// Each layer index becomes one bit, e.g. layer 8 gives 256, and the bits are OR-ed
			// into one mask.
			int hitMask = 1 << LayerMask.NameToLayer("Environment") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Shield") | 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Turret") | 1 << LayerMask.NameToLayer("Player1") | 1 << LayerMask.NameToLayer("Player2");
			return hitMask;
		}
		#endregion

		public string GetName()
		{
			// Looks up the localized name from NameTerm.
			return ScriptLocalization.Get(NameTerm);
		}

		public string GetDescription()
		{
			return ScriptLocalization.Get(DescriptionTerm);
		}
	}
}
