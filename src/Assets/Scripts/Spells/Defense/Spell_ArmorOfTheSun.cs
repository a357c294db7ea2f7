/*
 * Toggleable armor spell that absorbs a set number of hits before it switches itself off. Pressing
 * checks CanCast and energy, drains energy and activates the armor. ArmorHit counts hits down from
 * m_maxDurability, and at zero AbortSpellCasting deactivates it and restores durability. SetActive
 * changes the wielder's armor flag and the stat, wand bar and controller colors locally. When
 * connected, it also sends a buffered RPC so other clients and late joiners recolor the wielder's
 * dummy and twins. Match reset and end events also abort the spell.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Spells.EnvironmentalSpells;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Spells.Defense
{
	[RequireComponent(typeof(PhotonView))]
	public class Spell_ArmorOfTheSun : SpellBase
	{

		/// <summary>
		/// Activating reads three entries from this array, so it needs at least three colors.
		/// </summary>
		[SerializeField] private Color[] m_highlightColors = null;
		private Renderer m_effectRenderer = null;
		private int m_durability = 0;
		
		private bool m_shieldActive = false;

		[Header("Armor")]
		[SerializeField] private int m_maxDurability = 1;
		[SerializeField] float m_deflectValue = 0.8f;

		/// <summary>
		/// Finds the first child renderer on first use and caches it.
		/// </summary>
		private Renderer Renderer
		{
			get
			{
				if (m_effectRenderer == null)
				{
					m_effectRenderer = GetComponentInChildren<Renderer>();
				}
				return m_effectRenderer;
			}
		}

		public float DeflectValue
		{
			get { return m_deflectValue; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
            
			if (PunSingleton<SceneControl>.Instance != null)
			{
				PunSingleton<SceneControl>.Instance.OnMatchReset += AbortSpellCasting;
				PunSingleton<SceneControl>.Instance.OnMatchEnd += AbortSpellCasting;
			}
		}

		protected override void OnDisable()
		{			
			base.OnDisable();
			StopAllCoroutines();
			base.OnEnable();
            
			if (PunSingleton<SceneControl>.Instance != null)
			{
				PunSingleton<SceneControl>.Instance.OnMatchReset -= AbortSpellCasting;
				PunSingleton<SceneControl>.Instance.OnMatchEnd -= AbortSpellCasting;
			}
		}

		protected override void Start()
		{
			base.Start();

			// Move Start and End Effects away from play area
			Vector3 spawnOffsetPosition = Vector3.up * -50f;
			string effectName = string.Format("{0}_Start", Type.ToString().Replace("Spell_", string.Empty));
			SpawnEffect(effectName, spawnOffsetPosition);

			effectName = string.Format("{0}_End", Type.ToString().Replace("Spell_", string.Empty));
			SpawnEffect(effectName, spawnOffsetPosition);

			// Durability restarts full on start; with the default of 1, a single ArmorHit ends the
			// armor.
			m_durability = m_maxDurability;

			if (Wand != null)
			{
				// Registers with the wand so ArmorHit can be reached through Wand.Armor.
				Wand.Armor = this;
			}
		}

		public void ArmorHit()
		{
			m_durability--;

			if (m_durability <= 0)
			{
				AbortSpellCasting();
			}
		}

		public override void SpellPress()
		{
			// Blocked while the armor is already on, so a second press cannot stack it.
			if (CanCast() == false || Wand.OutOfEnergy(GetCastCost(), m_costType))
			{
				return;
			}

			GameControl.Instance.Platform.TriggerHaptics(m_spellPressHaptics, true);
			OnPress();
		}

		protected override void OnPress()
		{
			DrainEnergy();
			SetActive(true);
		}

		public override void SpellHold() { }

		/// <summary>
		/// Release does not end the armor; it stays on until hits or an abort turn it off.
		/// </summary>
		public override void SpellRelease(bool forceRelease = false)
		{
			GameControl.Instance.Platform.TriggerHaptics(m_spellReleaseHaptics, true);
			Wielder.UpdatePlayerPropertyManaUsed();
		}

		protected override void OnHold() { }

		protected override void OnRelease(bool forceRelease = false) { }

		public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
		{
			// A back button abort leaves the armor running.
			if (backButtonForce)
			{
				return;
			}

			StopAllCoroutines();
			m_durability = m_maxDurability;

			if (m_shieldActive)
			{
				SetActive(false, discret);
			}
		}

		protected void SetActive(bool active, bool discret = false)
		{
			m_shieldActive = active;

			SetWandChargeEffectActive(active, true);

			if (discret == false)
			{
				// For example, the type Spell_ArmorOfTheSun produces ArmorOfTheSun_Start or
				// ArmorOfTheSun_End.
				string effectName = string.Format("{0}_{1}", Type.ToString().Replace("Spell_", string.Empty), active ? "Start" : "End");
				SpawnEffect(effectName, m_player.Movement.GetPlayerPosition());
			}

			if (Wand != null && Wand.Wielder != null)
			{
				Wand.Wielder.IsArmorActive = active;
			}

			SetStatsHandlerColor(active);
			SetWandStatsHandlerColor(active);
			SetStatsHandlerControllerColor(active);

			if (NetworkUtils.ConnectedToGame)
			{
				// OthersBuffered skips the caster, who already applied the state above, and
				// replays the latest calls to clients that join later.
				photonView.RPC("PunHighlightActive", PhotonTargets.OthersBuffered, active);
			}
		}

		private void SetStatsHandlerControllerColor(bool active)
		{
			m_player.StatsHandlerController?.SetArmorActive(active);
		}

		private void SetStatsHandlerColor(bool active)
		{
			if (m_player.StatsHandler == null)
			{
				return;
			}

			m_player.StatsHandler.ShowStat(0); // Spell_ArmorOfTheSun
			if (active)
			{
				m_player.StatsHandler.SetColor(0, m_highlightColors[0], m_highlightColors[1], m_highlightColors[2]);
			}
			else
			{
				m_player.StatsHandler.SetColor(0);
			}
		}

		private void SetWandStatsHandlerColor(bool active)
		{
			if (Wand == null || Wand.UI == null)
			{
				return;
			}

			if (active)
			{
				Wand.UI.SetBarColor(0, m_highlightColors[0], m_highlightColors[1], m_highlightColors[2]);
			}
			else
			{
				Wand.UI.ResetBarColor(0);
			}
		}

		[PunRPC]
		private void PunHighlightActive(bool active)
		{
			// Runs on remote clients: active armor turns the wielder's dummy transparent and
			// tinted, inactive restores the player material and white.
			if (Wielder.Dummy != null)
			{
				Wielder.Dummy.SetMaterial(active ? DummyMaterialType.Transparent : DummyMaterialType.Player,
					active ? Colors.ArmorActive : Color.white, active);
			}
			
			SetTwinsMaterial(active);
		}

		private void SetTwinsMaterial(bool active)
		{
			if (Wand.Twins == null || Wand.Twins.m_duplicates.IsEmpty()) 
				return;
			
			DummyMaterialType materialType = active ? DummyMaterialType.Transparent : DummyMaterialType.Player;
			Color activeColor = active ? Colors.ArmorActive : Color.white;

			foreach (Dummy t in Wand.Twins.m_duplicates)
			{
				if (t != null)
				{
					t.SetMaterial(materialType, activeColor, active);
				}
			}
		}

		public override void OnSpellSelect()
		{
			m_player.Aim.SetAimReticle(ReticleType);
		}

		public override void OnSpellChange() { }

		public override bool CanCast()
		{
			// m_shieldActive stays true until SetActive(false), so casting again needs an abort
			// first.
			return !m_casting && !m_shieldActive;
		}
	}
}
