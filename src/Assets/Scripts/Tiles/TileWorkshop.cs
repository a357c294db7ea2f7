/*
 * Pairs two workshop tiles so that interacting with the visible one moves the workshop player onto
 * it, hides it and shows its partner; looking at a tile toggles its particle effects.
 */
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
	public class TileWorkshop : Interactable
	{
		#region Editor Fields

		[SerializeField]
		private TileWorkshop m_otherTile;

		[SerializeField]
		private bool m_startTile;

		#endregion

		private void OnEnable()
		{
			OnInteract += TileInteract;
			OnLookEnter += TileLookEnter;
			OnLookExit += TileLookExit;
		}

		private void OnDisable()
		{
			CancelInvoke();
			OnInteract -= TileInteract;
			OnLookEnter -= TileLookEnter;
			OnLookExit -= TileLookExit;
		}

		private void Start()
		{
			if (m_startTile)
			{
				// A start tile runs this after 0.05 seconds, so the player begins on it.
				Invoke("TileInteract", 0.05f);
				TileManager.Instance?.SetMaterial(0);
			}
		}

		private void TileLookEnter()
		{
			ToggleParticleEffects(true);
		}

		private void TileLookExit()
		{
			ToggleParticleEffects(false);
		}

		private void TileInteract()
		{
			PlayerControl.InstanceInWorkshop.transform.position = transform.position;
			gameObject.SetActive(false);
			m_otherTile.gameObject.SetActive(true);
		}
	}
}
