using Assets.Scripts.Tiles;
using Assets.Scripts.UI.HUD;
using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Moves the player to a tile in three steps: fade the screen out, lerp across, then fade back
    /// in, with caller callbacks at start and end.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class TeleportHandler : MonoBehaviour
    {
        public delegate void TeleportCallbacks();

        public Wielder Wielder { get; set; }

        public PlayerControl Player { get; private set; }

        

        public float m_teleportFadeTime = 0.1f;

        public float m_teleportStartTime;

        private Vector3 m_teleportStartPosition;
        private Vector3 m_teleportEndPosition;
        private float m_teleportDistance;
        private float m_teleportAcceleration; // Once the player gets close enough to their destination, accellerate to get there faster

        public bool IsTeleporting { get; private set; }
        private bool m_shouldTeleport;

        // Callbacks
        protected TeleportCallbacks OnTeleportStart;
        protected TeleportCallbacks OnTeleportEnd;

        private Tile m_newTile;

        private void Update()
        {
            // The coroutine sets this flag only after the fade-out, so the per-frame movement
            // starts after the screen is covered.
            if (m_shouldTeleport)
            {
                TeleportTransport();
            }
        }

        // Resets the teleport part of this script, needed for a scene match reset
        public void ResetTransform(Tile resetTile)
        {
            // A null tile leaves any running teleport untouched.
            if (resetTile == null) { return; }

            // If we're still attempting to teleport, set the position one final time to the
            // position we want to teleport to
            if (m_shouldTeleport)
            {
                transform.position = m_teleportEndPosition;
            }

            m_shouldTeleport = false;
            IsTeleporting = false;

            // Move the wizard back to their eraly post position if they were mid-teleport
            transform.SetParent(null);
            transform.position = resetTile.transform.position;
        }

        #region Teleport Methods

        public void TeleportPlayer(Tile newTile, TeleportCallbacks startCallback, TeleportCallbacks endCallback)
        {
            // No teleport after game over; neither callback is stored or called.
            if (PunSingleton<SceneControl>.Instance != null && PunSingleton<SceneControl>.Instance.GameOver)
            {
                return;
            }

            // Both callbacks are invoked without a null check, so callers must pass non-null
            // delegates.
            OnTeleportStart = startCallback;
            OnTeleportEnd = endCallback;

            if (Player == null)
            {
                // Cached from Wielder on first use, so Wielder must be assigned before the first
                // teleport.
                Player = Wielder.Player;
            }

            Player.ResetHighlightedTile();

            // The current tile changes immediately, before the fade and the move.
            Player.Movement.SetCurrentTile(newTile);
            SetTeleportVariables(newTile);

            // Stopping by name works because the coroutine is also started by name; the stopped
            // run does not reach its end callback.
            StopCoroutine("Teleport");
            StartCoroutine("Teleport");
        }

        private void SetTeleportVariables(Tile newTile)
        {
            m_newTile = newTile;

            m_teleportStartPosition = transform.position;
            m_teleportEndPosition = newTile.transform.position;

            m_teleportDistance = Vector3.Distance(m_teleportStartPosition, m_teleportEndPosition);
            // Distance divided by 6, clamped to at least 1: a distance of 12 gives 2, and a
            // distance of 3 gives 0.5, which is raised to 1.
            m_teleportAcceleration = Mathf.Clamp(m_teleportDistance / 3 / 2, 1f, m_teleportDistance); // Tweak this to change the acceleration
        }

        private System.Collections.IEnumerator Teleport()
        {
            OnTeleportStart();

            IsTeleporting = true;

            // Invincibility covers the fade-out as well as the move.
            Wielder.IsInvincible = true;

            // Make this object a child of no parent, we're moving the entire player!
            transform.SetParent(null);

            // If we have a fade, we want to wait until the screen fade has finished fading out before teleporting
            if (FadeHandler.Instance != null)
            {
                FadeHandler.Instance.BlockScreenFlash = true;
                FadeHandler.Instance.FadeOut(m_teleportFadeTime, 0.25f, Color.white, false);

                while (FadeHandler.Instance.IsFading)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Start the actual teleportation
            m_teleportStartTime = Time.time;
            // The start time is taken after the fade, so the fade does not count toward the lerp.
            m_shouldTeleport = true;

            // Cleared by ResetTeleport on arrival or by ResetTransform.
            while (IsTeleporting)
            {
                yield return new WaitForEndOfFrame();
            }

            OnTeleportEnd();
            Wielder.IsInvincible = false;

            if (FadeHandler.Instance != null)
            {
                FadeHandler.Instance.BlockScreenFlash = false;

                // When the game ended during the teleport, the screen is not faded back in.
                if (PunSingleton<SceneControl>.Instance.GameOver)
                {
                    // Update the HUD marker's position to where the player instantly moved
                    MonoSingleton<HUD>.Instance.UpdatePosition();
                }
                else
                {
                    // Fade back into normal Screen
                    FadeHandler.Instance.FadeIn(m_teleportFadeTime, false);
                }
            }
        }

        private void TeleportTransport()
        {
            if (!m_shouldTeleport) { return; }

            if (m_newTile.IsElevatorTile)
            {
                // We need the position of the elevator to be accurate the entire time
                m_teleportEndPosition = m_newTile.transform.position;
            }

            // Lerp between the start and the end position
            float fracComplete = (Time.time - m_teleportStartTime) * (45f * m_teleportAcceleration);
            // The fraction of the path covered. With a distance of 12 and an acceleration of 2,
            // speed is 90 units/s, so arrival takes about 0.13 s.
            float hFactor = fracComplete / m_teleportDistance;

            transform.position = Vector3.Lerp(m_teleportStartPosition, m_teleportEndPosition, hFactor);

            // Lerp clamps the fraction to 1, so the end position is eventually returned exactly
            // and this check ends the move.
            if (transform.position == m_teleportEndPosition)
            {
                ResetTeleport();
            }
        }

        private void ResetTeleport()
        {
            // Does nothing once the teleport has already finished.
            if (!m_shouldTeleport) { return; }

            // As long as this tile is an elevator tile (which regularly moves), we want to ride on top of it! (set unit's parent as tile)
            if (m_newTile != null && m_newTile.IsElevatorTile)
            {
                transform.SetParent(m_newTile.transform);
                transform.localPosition = Vector3.zero;
            }

            m_shouldTeleport = false;
            IsTeleporting = false;

            m_teleportDistance = 0;
        }
        #endregion
    }
}
