/*
 * Keeps track of the tile the player stands on. It keeps tile occupancy in SceneControl, the
 * networked "TI" player property, the HUD track position and the wielder all matching that tile.
 * The tile is cached in m_currentTile and found lazily by raycasts, or by the nearest tile when
 * none is given. SetCurrentTile always releases the old tile before claiming the new one. On scene
 * reset the player is snapped back to its start tile through TeleportHandler.ResetTransform.
 */
using UnityEngine;

public class PlayerMovement : PlayerBase
{
	public GameObject m_atmoEffect;

	public float m_moveSpeed = 3f;
	public float m_maximumOffsetBounds = 1.25f;

	public bool m_blockMovement;

	public bool m_onElevatorTile;

	Tile m_currentTile;
	Rigidbody m_rigidBody;

	public Tile StartTile {
		// Clamp01 squeezes Index - 1 into 0..1 before the int cast. Index 1 gives start tile 0,
		// Index 2 gives 1, and Index 0 or 3 gives 0 or 1.
		get { return SceneControl.Instance.GetStartTile((int)Mathf.Clamp01(Player.Wielder.Index - 1)); }
	}

	public bool AtStartTile {
		// Requires both the matching tile and a position within 0.001 units of its centre.
		get { return GetCurrentTile() == StartTile && Vector3.Distance(transform.position, StartTile.transform.position) < 0.001f; }
	}


	void OnEnable()
	{
		// Only an Active player subscribes. If Player is still null when enabled, no reset handler
		// is attached.
		if (Player != null && Player.m_controlMode == Wielder.WielderModes.Active) {
			SceneControl.onReset += OnReset;
		}
	}
	
	void OnDisable()
	{
		if (Player != null && Player.m_controlMode == Wielder.WielderModes.Active) {
			SceneControl.onReset -= OnReset;
		}
	}

	void OnReset()
	{
		if (Player != null && Player.m_controlMode == Wielder.WielderModes.Passive) { return; }

		if (GetCurrentTile() != StartTile) {
			// The current tile is released before moving home, unless it already is the start
			// tile.
			SceneControl.Instance.OccupyTile(GetCurrentTile().photonView.viewID, -1);
		}
		ResetPosition();
	}

	public void ResetPosition()
	{
		StartTile.SetTilePropsActive();
		// If the player is at the start tile or still teleporting, it does not move. The current
		// tile is claimed if free, or freed if another wielder holds it.
		if (AtStartTile || Player.Wielder.Teleport.IsTeleporting) {
			if (!GetCurrentTile().IsOccupied) {
				SceneControl.Instance.OccupyTile(GetCurrentTile().photonView.viewID, Player.Wielder.ViewID);
			}
			else if (GetCurrentTile().Occupant != Player.Wielder) {
				SceneControl.Instance.OccupyTile(GetCurrentTile().photonView.viewID, -1);
			}

			return;
		}

		if (!SceneControl.Instance.CompareStartTile(GetCurrentTile())) {
			SceneControl.Instance.OccupyTile(GetCurrentTile().photonView.viewID, -1);
		}

		Player.Wielder.Teleport.ResetTransform(StartTile);

		// Clearing the cache stops SetCurrentTile from releasing the start tile that was just
		// assigned.
		m_currentTile = null;
		SetCurrentTile(StartTile);

		SceneControl.Instance.HUD.SetTrackPosition(StartTile.transform.position);
	}

	public void MovementStart()
	{
		if (Player.m_controlMode == Wielder.WielderModes.Active) {
			Player.ResetObjectLayer();
		}
		SetCurrentTile(GetCurrentTile());
		GetCurrentTile().SetTilePropsActive();

		if (m_onElevatorTile) {
			// On an elevator tile the player is parented at zero offset so that it rides with the
			// tile.
			transform.SetParent(GetCurrentTile().transform);
			transform.localPosition = Vector3.zero;
		}
	}

	public Tile GetCurrentTile()
	{
		if (m_currentTile != null) { return m_currentTile; }

		RaycastHit hit;
		Vector3 tileRay = transform.position;
		tileRay.y = 0.2f;

		Tile currentTile = null;
		// First a 1-unit ray is cast down from 0.2 units above the feet onto the tile mask. If
		// that misses, a ray is cast up onto the teleport mask, and the Tile is taken from the hit
		// collider's parent. A null result is not cached, so the next call retries.
		if (Physics.Raycast(new Ray(transform.position + new Vector3(0f, 0.2f, 0f), -transform.up), out hit, 1f, (int)Tile.TileMask))
		{
			currentTile = hit.collider.GetComponent<Tile>();
		}
		else if (Physics.Raycast(new Ray(transform.position, transform.up), out hit, 1f, (int)Tile_Teleport.TeleportMask)) {
			currentTile = hit.collider.GetComponentInParent<Tile>();
		}

		m_currentTile = currentTile;
		return m_currentTile;
	}

	public void SetCurrentTile(Tile newTile)
	{
		if (newTile == null && !CanGetClosestTile(out newTile)) { return; }

		Tile oldTile = m_currentTile;
		m_currentTile = newTile;

		//Clear the old tile first, as the new tile might be the same as th old tile on finish levels
		if (oldTile != null) {
			SceneControl.Instance.OccupyTile(oldTile.photonView.viewID, -1);
		}

		// A Passive mover only releases its old tile here. TeleportHandler claims the new tile for
		// it.
		if (Player.m_controlMode == Wielder.WielderModes.Passive) { return; }
		
		m_currentTile.SetTilePropsActive();
		m_onElevatorTile = m_currentTile.IsElevatorTile;
		SceneControl.Instance.OccupyTile(m_currentTile.photonView.viewID, Player.Wielder.ViewID);

		PlayerProperty.SetPlayerProperty("TI", m_currentTile.photonView.viewID);
		SceneControl.Instance.HUD.SetTrackPosition(m_currentTile.transform.position);
		Player.Wielder.SetCurrentTile(m_currentTile.photonView.viewID);
	}

	public bool CanGetClosestTile(out Tile newTile)
	{
		newTile = null;
		float closestDist = Mathf.Infinity;

		// Picks the tile whose centre is nearest within a 3-unit sphere. Each collider on the tile
		// mask is expected to carry a Tile. Returns false when none is found.
		Collider[] cols = Physics.OverlapSphere(transform.position, 3f, (int)Tile.TileMask);

		foreach (var item in cols) {
			Tile tile = item.GetComponent<Tile>();
			float dist = Vector3.Distance(transform.position, tile.transform.position);

			if (dist < closestDist) {
				newTile = tile;
				closestDist = dist;
			}
		}

		return (newTile != null);
	}
}
