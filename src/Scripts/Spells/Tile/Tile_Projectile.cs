/*
 * Tile projectile spell that can only be cast at the wielder's highlighted tile. CanCast requires
 * such a tile, and FireStraight arcs to its position and spawns through a buffered RPC or locally.
 * GetHighlightTile follows highlight changes: it moves a highlight effect onto the tile and
 * redraws the trajectory preview, or parks and hides the effect when given no tile. Selecting or
 * changing the spell asks the tile manager to refresh tile availability.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using UnityEngine;

public class Tile_Projectile : SpellBase_Projectile, ITileSpell
{
	[Header("Tile")]
	[SerializeField]
	private GameObject m_tileHighlightEffect;

	[SerializeField]
	private bool m_highlightLookAtPlayer;

	public override void OnSpellSelect()
	{
		base.OnSpellSelect();
		PunSingleton<TileManager>.Instance?.UpdateTileAvailability();
	}

	public override void OnSpellChange()
	{
		m_tileHighlightEffect?.SetActive(false);
		PunSingleton<TileManager>.Instance?.UpdateTileAvailability();
	}

	protected override void Start()
	{
		m_projectileBehaviour = Assets.Scripts.Enums.ProjectileBehaviour.Tile;
		base.Start();
	}

	protected override void FireStraight(int opponentID, bool forceRelease, bool drainEnergy)
	{
		// Without a highlighted tile nothing fires and no energy is drained.
		if (!(Wand.Wielder.HighlightedTile == null))
		{
			if (drainEnergy)
			{
				DrainEnergy();
			}
			m_spellArcPoints[0] = SpawnPosition;
			m_spellArcPoints[2] = Wielder.HighlightedTile.transform.position;
			m_spellArcPoints[1] = GetOffsettedMidPointUp(m_spellArcPoints[0], m_spellArcPoints[2], m_maxOffset);
			if (NetworkUtils.ConnectedToGame)
			{
				photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentID);
			}
			else
			{
				CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentID);
			}
		}
	}

	public override bool CanCast()
	{
		if (!m_casting)
		{
			// Allowed only when not already casting and a tile is highlighted.
			return Wand.Wielder.HighlightedTile != null;
		}
		return false;
	}

	public void GetHighlightTile(Tile tile)
	{
		// Unity's overloaded null check also catches a destroyed object.
		if (!(base.gameObject == null))
		{
			if (tile == null)
			{
				if (m_tileHighlightEffect != null)
				{
					// Reparents the effect under the spell before hiding it, so it no longer sits
					// on a tile.
					m_tileHighlightEffect.transform.SetParent(base.transform);
					m_tileHighlightEffect.SetActive(false);
				}
				if (m_showTrajectory)
				{
					Wand.HideDots();
				}
				return;
			}
			if (m_showTrajectory)
			{
				m_spellArcPoints[0] = SpawnPosition;
				// The preview targets Wielder.HighlightedTile, not the tile argument.
				m_spellArcPoints[2] = Wielder.HighlightedTile.transform.position;
				m_spellArcPoints[1] = GetOffsettedMidPointUp(m_spellArcPoints[0], m_spellArcPoints[2], m_maxOffset);
				Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive);
			}
			if (m_tileHighlightEffect != null)
			{
				m_tileHighlightEffect.transform.SetParent(tile.transform);
				m_tileHighlightEffect.transform.localPosition = Vector3.zero;
				if (m_highlightLookAtPlayer)
				{
					// Faces the camera pivot at the effect's own height, so it turns only around
					// the vertical axis.
					Vector3 position = m_player.CameraPivotTransform.position;
					position.y = m_tileHighlightEffect.transform.position.y;
					m_tileHighlightEffect.transform.LookAt(position);
				}
				m_tileHighlightEffect.SetActive(true);
			}
		}
	}
}
