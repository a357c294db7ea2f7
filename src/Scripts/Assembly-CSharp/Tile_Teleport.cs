/*
 * Teleports the wielder to the highlighted tile, releasing the current tile and claiming the
 * target through TileManager. The move starts at once. If the claim callback reports failure while
 * the wielder is already on the target, the wielder is sent back and the energy refunded.
 */
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using UnityEngine;

public class Tile_Teleport : SpellBase_Tile
{
	private Tile m_previousTile;

	private Tile m_targetTile;

	protected override void Start()
	{
		base.Start();
		// Both tiles are still null here, so every point of the effect path is (0, -50, 0) raised
		// one unit.
		SpawnStartEffect(Vector3.up * -50f);
		SpawnEffect("TeleportArrive", Vector3.up * -50f);
	}

	public override void OnSpellChange()
	{
		m_casting = false;
		base.OnSpellChange();
	}

	public override void OnSpellSelect()
	{
		if (m_player != null)
		{
			PunSingleton<TileManager>.Instance?.SetMaterial(0);
		}
		base.OnSpellSelect();
	}

	protected override void OnPress()
	{
		if (!PunSingleton<TileManager>.Instance)
		{
			return;
		}
		DrainEnergy();
		m_targetTile = Wand.Wielder.HighlightedTile;
		m_previousTile = Wand.Wielder.CurrentTile;
		// The old tile is passed without the occupy flag, and the target claim reports back
		// through OnTileOccupiedChecked. Teleporting does not wait for that answer.
		PunSingleton<TileManager>.Instance.OccupyTile(m_previousTile);
		PunSingleton<TileManager>.Instance.OccupyTile(m_targetTile, occupy: true, Wielder.photonView, OnTileOccupiedChecked);
		Wand.Wielder.Teleport.TeleportPlayer(m_targetTile, OnStart, OnEnd);
	}

	private void OnTileOccupiedChecked(Tile tile, bool sucessfullyOccupied)
	{
		if (!sucessfullyOccupied && Wand.Wielder.CurrentTile == m_targetTile)
		{
			PunSingleton<TileManager>.Instance?.OccupyTile(m_previousTile, occupy: true, Wielder.photonView);
			Wand.Wielder.Teleport.TeleportPlayer(m_previousTile, OnStart, OnEnd);
			GainEnergy();
		}
	}

	private void SpawnStartEffect(Vector3 startPosition)
	{
		// Each end falls back to startPosition when its tile is missing and is raised one unit.
		// For example, tiles at (0,0,0) and (4,0,0) give ends (0,1,0) and (4,1,0).
		Vector3? previousTilePosition = (m_previousTile ? new Vector3?(m_previousTile.transform.position) : null);
		Vector3 startPoint = (previousTilePosition ?? startPosition) + Vector3.up;
		Vector3? targetTilePosition = (m_targetTile ? new Vector3?(m_targetTile.transform.position) : null);
		Vector3 endPoint = (targetTilePosition ?? startPosition) + Vector3.up;
		Vector3[] points = new Vector3[3]
		{
			startPoint,
			MathUtils.GetMidPoint(startPoint, endPoint),
			endPoint
		};
		SpawnEffect("Teleport", startPosition, points);
	}

	private void OnStart()
	{
		SpawnStartEffect(m_player.Movement.GetPlayerPosition());
		ChangeClip(0);
		PlaySfx(base.transform.position, networked: false);
	}

	private void OnEnd()
	{
		SpawnEffect("TeleportArrive");
		m_casting = false;
		m_newTile = null;
	}

	public override bool CanCast()
	{
		if (!Wand.Wielder.CanTeleport)
		{
			ChangeClip(1);
			PlaySfx(Vector3.zero, networked: true);
			return false;
		}
		return base.CanCast() && !IsActive && !Wand.Wielder.HighlightedTile.IsOccupied;
	}

	/// <summary>
	/// OnEnd runs first so m_casting and m_newTile are cleared even on abort. backButtonForce is
	/// not passed on.
	/// </summary>
	public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
	{
		OnEnd();
		base.AbortSpellCasting(discret);
	}
}
