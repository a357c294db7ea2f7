/*
 * Defensive spell that spawns networked dummy copies of the wielder on random free tiles. Press
 * clears any existing copies and marks casting; release drains energy and spawns
 * m_numberOfDuplicates copies. Each tile is claimed through TileManager.OccupyTile. Its callback
 * either spawns a dummy on the claimed tile or picks another tile and tries again. The spell
 * registers itself as Wand.Twins, which other spells use to reach m_duplicates.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Spells.Utils;
using Assets.Scripts.Tiles;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
namespace Assets.Scripts.Spells.Defense {
	public class Spell_DevilsTwins : SpellBase
	{
		[Header("Devils Twin")]
		public		List<Dummy>			m_duplicates = new List<Dummy>();

		private		string				m_pathName = null;

		[SerializeField]	WandChargeEffect	m_instantiationEffect = null;
		[SerializeField]	int					m_numberOfDuplicates = 2;

		private List<Tile>		m_selectedTiles;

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

            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchReset -= AbortSpellCasting;
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= AbortSpellCasting;
            }
		}

		protected override void Start()
		{
			// The prefab path is Dummies/ followed by the CharacterType name stored in the owner's
			// C0 player property.
			m_pathName = "Dummies/" + (CharacterType)(int)PlayerProperty.GetPlayerProperty("C0", Wielder.Owner);

			SetWandChargeEffectActive(false, true);

			if (Wand != null)
			{
				Wand.Twins = this;
			}
		}

		public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
		{
			// Back button aborts change nothing; a discret abort ends casting but keeps existing
			// copies.
			if (!backButtonForce)
			{
				m_casting = false;

				if (!discret)
				{
					ClearDuplicates();
				}
			}
		}

		public override bool CanCast()
		{
			// Needs at least one free tile, and is never available in the basement.
			return base.CanCast() && 
				TileManager.sm_freeTiles.Count > 0 &&
				GameControl.InBasement == false;
		}

		public override void SpellPress()
		{
			if (CanCast() && !Wand.OutOfEnergy(GetCastCost(), m_costType))
			{
				GameControl.Instance.Platform.TriggerHaptics(m_spellPressHaptics, true);
				OnPress();
			}
		}

		protected override void OnPress()
		{
			ClearDuplicates();
			m_casting = true;
		}

		protected override void OnHold() { }

		protected override void OnRelease(bool forceRelease = false)
		{
			DrainEnergy();
			InstantiateDuplicates();
			m_casting = false;
		}

		public void ClearDuplicates()
		{
			if (m_duplicates == null || m_duplicates.Count == 0)
			{
				return;
			}

			for (int i = 0; i < m_duplicates.Count; i++)
			{
				if (m_duplicates[i] != null)
				{
					// Each live copy gets OnHit(-1f) before the list is emptied, so list and scene
					// agree afterwards.
					m_duplicates[i].OnHit(-1f);
				}
			}

			m_duplicates.Clear();
		}

		void InstantiateDuplicates() {
			if (GameControl.InBasement == true) return;
			
			PlayInstantiationEffect();
			PlaySfx();

			if (m_selectedTiles == null)
			{
				// The list is reused between casts, with its capacity sized to the copy count.
				m_selectedTiles = new List<Tile>(m_numberOfDuplicates);
			}
			else
			{
				m_selectedTiles.Clear();
			}

			for (int i = 0; i < m_numberOfDuplicates; i++)
			{
				// Each pick is given the tiles chosen so far. An entry can be null when no
				// TileManager exists or no tile is returned.
				m_selectedTiles.Add(PunSingleton<TileManager>.Instance?.GetRandomTile(m_selectedTiles));
			}

			GetTileAndInstantiate();
		}

		private void GetTileAndInstantiate()
		{
			for (var i = 0; i < m_numberOfDuplicates; i++)
			{
				// Null picks are skipped, so fewer copies than requested may spawn.
				if (m_selectedTiles[i] == null) continue;

				PunSingleton<TileManager>.Instance?.OccupyTile(m_selectedTiles[i], true, null, OnTileOccupiedChecked);
			}
		}

		void OnTileOccupiedChecked(Tile tile, bool sucessfullyOccupied)
		{
			if (!sucessfullyOccupied)
			{
				// A failed claim adds a replacement tile and retries. The list can therefore grow
				// past m_numberOfDuplicates, and retrying stops once no tile is returned.
				Tile tile2 = PunSingleton<TileManager>.Instance.GetRandomTile(m_selectedTiles);

				if (tile2 == null)
				{
					return;
				}

				m_selectedTiles.Add(tile2);
				PunSingleton<TileManager>.Instance?.OccupyTile(tile2, true, null, OnTileOccupiedChecked);

				return;
			}

			NetworkUtils.Instantiate("TeleportArrive", tile.transform.position, Quaternion.identity);
			// Spawn data holds the wielder's, the tile's and this spell's view ids, in that order.
			object[] data = {
				Wielder.photonView.viewID,
				tile.photonView.viewID,
				photonView.viewID
			};
			Dummy dummy = NetworkUtils.Instantiate(m_pathName, tile.transform.position, Wielder.transform.rotation, 0, data).GetComponent<Dummy>();

			// Offline, the copy is set up and its tile claimed here directly, since no network
			// spawn follows.
			if (!NetworkUtils.ConnectedToGame)
			{
				m_duplicates.Add(dummy);
				dummy.IsDuplicate = true;
				dummy.m_wielder = Wielder;
				dummy.SetConnectedTile(tile);

				PunSingleton<TileManager>.Instance?.OccupyTile(tile, true, photonView);
			}
		}

		private void PlayInstantiationEffect()
		{
			if (m_instantiationEffect == null)
			{
				return;
			}

			m_instantiationEffect.DisableEmitters(m_instantiationEffect.gameObject);
			SetWandChargeEffectActive(true, true);
		}
	}
}
