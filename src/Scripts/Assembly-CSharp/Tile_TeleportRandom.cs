/*
 * Teleports the wielder to a random tile from TileManager. CanCast both tests for a tile and
 * stores the pick in m_randomTile, OnPress consumes it, and OnEnd clears it so each cast picks
 * again. If the claim on the picked tile fails, another random tile is tried with the same
 * callback. This repeats until a claim succeeds or no tile is returned, and then the wielder falls
 * back to the previous tile. No energy is refunded.
 */
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using Assets.Scripts.Tiles;
using UnityEngine;

public class Tile_TeleportRandom : SpellBase_Tile
{
	private Tile m_previousTile;

	private Tile m_randomTile;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The match-reset subscription clears m_casting, so a teleport cut off by a reset does not
		// make CanCast fail afterwards.
		if ((bool)PunSingleton<SceneControl>.Instance)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset += OnReset;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if ((bool)PunSingleton<SceneControl>.Instance)
		{
			PunSingleton<SceneControl>.Instance.OnMatchReset -= OnReset;
		}
	}

	public override void OnSpellSelect()
	{
		base.OnSpellSelect();
	}

	public override void OnSpellChange()
	{
		m_casting = false;
		base.OnSpellChange();
	}

	protected override void OnPress()
	{
		// A null tile aborts before any energy is drained.
		if (m_randomTile == null)
		{
			AbortSpellCasting();
			return;
		}
		DrainEnergy();
		m_previousTile = Wand.Wielder.CurrentTile;
		PunSingleton<TileManager>.Instance.OccupyTile(m_previousTile);
		PunSingleton<TileManager>.Instance.OccupyTile(m_randomTile, occupy: true, Wielder.photonView, OnTileOccupiedChecked);
		Wand.Wielder.Teleport.TeleportPlayer(m_randomTile, OnStart, OnEnd);
	}

	private void OnReset()
	{
		m_casting = false;
	}

	private void OnTileOccupiedChecked(Tile tile, bool sucessfullyOccupied)
	{
		if (!sucessfullyOccupied)
		{
			if (CanGetRandomTile(out m_randomTile))
			{
				PunSingleton<TileManager>.Instance?.OccupyTile(m_randomTile, occupy: true, Wielder.photonView, OnTileOccupiedChecked);
				Wand.Wielder.Teleport.TeleportPlayer(m_randomTile, OnStart, OnEnd);
			}
			else
			{
				PunSingleton<TileManager>.Instance?.OccupyTile(m_previousTile, occupy: true, Wielder.photonView);
				Wand.Wielder.Teleport.TeleportPlayer(m_previousTile, OnStart, OnEnd);
			}
		}
	}

	protected override void OnRelease(bool forceRelease = false)
	{
		base.OnRelease(forceRelease);
		// m_casting is cleared right after release, and OnEnd clears it again when the teleport
		// finishes.
		m_casting = false;
	}

	private void SpawnStartEffect(Vector3 startPosition)
	{
		Vector3? previousTilePosition = (m_previousTile ? new Vector3?(m_previousTile.transform.position) : null);
		Vector3 startPoint = (previousTilePosition ?? startPosition) + Vector3.up;
		Vector3? randomTilePosition = (m_randomTile ? new Vector3?(m_randomTile.transform.position) : null);
		Vector3 endPoint = (randomTilePosition ?? startPosition) + Vector3.up;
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
		m_randomTile = null;
		m_newTile = null;
		m_casting = false;
	}

	public override bool CanCast()
	{
		if (!CanGetRandomTile(out m_randomTile))
		{
			ChangeClip(1);
			PlaySfx(Vector3.zero, networked: true);
			return false;
		}
		// Only the random pick and m_casting are checked here; base.CanCast is not consulted.
		return !m_casting;
	}

	/// <summary>
	/// Returns false when there is no TileManager or it yields no tile.
	/// </summary>
	private bool CanGetRandomTile(out Tile newTile)
	{
		newTile = PunSingleton<TileManager>.Instance?.GetRandomTile(null);
		return newTile != null;
	}
}
