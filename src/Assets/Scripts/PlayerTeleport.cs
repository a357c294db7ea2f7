/*
 * Moves a wielder to a new tile. TeleportPlayer updates tile ownership and restarts the Teleport
 * coroutine. For active players the coroutine fades out, then sets IsTeleporting. While that flag
 * is set, Update lerps the transform toward the tile. When the end is reached, ResetTeleport
 * clears the flag, parents the wielder onto elevator tiles and syncs the dummy position by Photon
 * RPC or a local call. The coroutine then runs the end callback and fades back in. The wielder is
 * invincible for the whole move.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class TeleportHandler : MonoBehaviour
{
	public float m_teleportFadeTime = 0.1f;

	/// <summary>
	/// Set only after the fade-out, so the lerp starts from zero progress.
	/// </summary>
	public float m_teleportStartTime;

	Vector3 m_teleportStartPosition;
	Vector3 m_teleportEndPosition;

	public const float TELEPORT_SPEED = 45f;

	float m_teleportDistance;
	float m_teleportAcceleration;

	Tile m_newTile;

	protected TeleportCallbacks onStart;
	protected TeleportCallbacks onEnd;

	public Wielder Wielder { get; set; }

	public PlayerControl Player { get; private set; }

	public bool IsTeleporting { get; private set; }

	public delegate void TeleportCallbacks();


	void Update()
	{
		if (!IsTeleporting) { return; }

		TeleportTransport();
	}

	public void ResetTransform(Tile resetTile)
	{
		if (resetTile == null) { return; }
		// A teleport in flight is finished at its end point first. Clearing IsTeleporting also
		// lets the Teleport coroutine run onEnd.
		if (IsTeleporting) {
			transform.position = m_teleportEndPosition;
		}
		IsTeleporting = false;

		transform.SetParent(null);

		transform.position = resetTile.transform.position;
		transform.rotation = resetTile.transform.rotation;
	}

	public void TeleportPlayer(Tile newTile, TeleportCallbacks startCallback, TeleportCallbacks endCallback)
	{
		// Once the game is over, new teleports are ignored and the callbacks are not replaced.
		if (SceneControl.Instance != null && SceneControl.Instance.GameOver) { return; }

		// Both callbacks are invoked without a null check, so callers must pass delegates.
		onStart = startCallback;
		onEnd = endCallback;

		switch (Wielder.m_mode) {
			case Wielder.WielderModes.Active:
				if (Player == null) {
					Player = Wielder.Player;
				}

				Player.ResetHighlightedTile();
				Player.Movement.SetCurrentTile(newTile);
				break;
			case Wielder.WielderModes.Passive:
				((BotAIController)(Wielder)).SetCurrentTile(newTile);
				SceneControl.Instance.OccupyTile(newTile.photonView.viewID, Wielder.ViewID);
				break;
		}

		SetTeleportVariables(newTile);
		// Stopping by name works because the coroutine is also started by name. A newer call
		// cancels the old coroutine before its onEnd.
		StopCoroutine("Teleport");
		StartCoroutine("Teleport");
	}

	void SetTeleportVariables(Tile newTile)
	{
		m_newTile = newTile;

		m_teleportStartPosition = transform.position;
		m_teleportEndPosition = newTile.transform.position;

		m_teleportDistance = Vector3.Distance(m_teleportStartPosition, m_teleportEndPosition);
		// The acceleration is distance / 6, clamped to at least 1. For example, 12 units gives 2,
		// so the speed is 90 units/s, about 0.13 s. At 3 units the value 0.5 is raised to 1,
		// giving 45 units/s.
		m_teleportAcceleration = Mathf.Clamp((m_teleportDistance / 3f) / 2f, 1f, m_teleportDistance);
	}

	IEnumerator Teleport()
	{
		Wielder.IsInvincible = true;
		transform.SetParent(null);
		onStart();

		if (Wielder.m_mode == Wielder.WielderModes.Active && FadeHandler.Instance != null) {
			FadeHandler.Instance.BlockScreenFlash = true;
			FadeHandler.Instance.FadeOut(m_teleportFadeTime, 0.25f, Color.white, false);

			// Movement waits for the white fade-out to finish before it starts.
			while (FadeHandler.Instance.IsFading) {
				yield return new WaitForEndOfFrame();
			}
		}

		m_teleportStartTime = Time.time;

		IsTeleporting = true;
		while (IsTeleporting) {
			yield return new WaitForEndOfFrame();
		}

		onEnd();
		Wielder.IsInvincible = false;

		if (Wielder.m_mode == Wielder.WielderModes.Active && FadeHandler.Instance != null) {
			FadeHandler.Instance.BlockScreenFlash = false;
			// After game over the HUD position is updated instead of fading back in.
			if (SceneControl.Instance.GameOver) {
				SceneControl.Instance.HUD.UpdatePosition();
			}
			else {
				FadeHandler.Instance.FadeIn(m_teleportFadeTime, false);
			}
		}
	}

	void TeleportTransport()
	{
		if (!IsTeleporting) { return; }
		if (m_newTile.IsElevatorTile) {
			// The end point is re-read every frame because elevator tiles move.
			m_teleportEndPosition = m_newTile.transform.position;
		}

		float distCovered = (Time.time - m_teleportStartTime) * (TELEPORT_SPEED * m_teleportAcceleration);
		float timeFraction = distCovered / m_teleportDistance;

		// Lerp clamps the fraction at 1, so the transform lands exactly on the end point. Unity's
		// approximate Vector3 equality then triggers ResetTeleport.
		transform.position = Vector3.Lerp(m_teleportStartPosition, m_teleportEndPosition, timeFraction);

		if (transform.position == m_teleportEndPosition) {
			ResetTeleport();
		}
	}

	void ResetTeleport()
	{
		if (!IsTeleporting) { return; }

		if (m_newTile != null && m_newTile.IsElevatorTile) {
			transform.SetParent(m_newTile.transform);
			transform.localPosition = Vector3.zero;
		}

		IsTeleporting = false;
		m_teleportDistance = 0f;

		if (NetworkUtils.ConnectedToGame) {
			// Other clients get the final position by RPC; offline, the dummy is moved directly.
			Wielder.photonView.RPC("ResetDummyPos", PhotonTargets.Others, transform.position, false);
		}
		else {
			Wielder.ResetDummyPos(transform.position, false);
		}
	}
}
