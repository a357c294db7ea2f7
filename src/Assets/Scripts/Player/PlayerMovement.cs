using Assets.Scripts.Tiles;
using Assets.Scripts.UI.HUD;
using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Keeps the player tied to one tile at a time. It caches that tile, claims it through
    /// TileManager and releases the previous one.
    /// </summary>
    public class PlayerMovement : PlayerBase
    {
        private Tile m_currentTile;

        private Rigidbody m_rigidBody;

        public GameObject m_atmoEffect;

        public float m_moveSpeed = 3.0f;
        public float m_maximumOffsetBounds = 1.25f;

        public bool m_onElevatorTile;

        // Starting tile for the current player
        public Tile StartTile
        {
            get
            {
                // The index is clamped to 0..1, so wielder index 0 or 1 maps to start tile 0 and
                // index 2 or higher maps to start tile 1.
                return PunSingleton<TileManager>.Instance?.GetStartTile((int)Mathf.Clamp01(Player.Wielder.GetIndex() - 1));
            }
        }

        // Check if the current player is at this starting tile
        public bool AtStartTile
        {
            get
            {
                // All three must hold: the tile matches, this wielder occupies it, and the player
                // sits within 0.001 of its centre.
                return GetCurrentTile() == StartTile &&
                    GetCurrentTile().OccupantWielder == Player.Wielder &&
                    Vector3.Distance(transform.position, StartTile.transform.position) < 0.001f;
            }
        }

        public bool IsStationary
        {
            get
            {
                return Vector3.Distance(transform.position, GetCurrentTile().transform.position) < 0.001f;
            }
        }
        #region Reset Methods


        private void OnEnable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
            {
                // OnDisable removes this handler again, so re-enabling does not register OnReset
                // twice.
                PunSingleton<SceneControl>.Instance.OnMatchReset += OnReset;
            }
        }

        private void OnDisable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchReset -= OnReset;
            }
        }

        private void OnReset()
        {
            if (Player == null) { return; }

            // Releases the tile being left. A player already on the start tile keeps its claim.
            if (GetCurrentTile() != StartTile)
            {
                PunSingleton<TileManager>.Instance?.OccupyTile(GetCurrentTile());
            }

            ResetPosition();
        }

        public void ResetPosition()
        {
            if (AtStartTile) { return; }

            StartTile.SetTilePropsActive();

            if (PunSingleton<TileManager>.Instance?.CompareStartTile(GetCurrentTile()) == false)
            {
                PunSingleton<TileManager>.Instance.OccupyTile(GetCurrentTile());
            }

            // WE don't need to update the start tile, we're teleporting away
            if (Player.Wielder.Teleport.IsTeleporting) { return; }

            Player.MarkAsInsideTileArea();

            Player.Wielder.Teleport.ResetTransform(StartTile);

            // Clear the variable to make sure the next call sets the tile
            m_currentTile = null;
            SetCurrentTile(StartTile);

            MonoSingleton<HUD>.Instance?.SetTrackPosition(StartTile.transform.position);
        }
        #endregion


        public Vector3 GetPlayerPosition()
        {
            // Only use the head position on Desktop builds, the VR uses their entire body for tracking
            if (GameControl.Instance.Platform.AllowsPositionTracking && Player.CameraPivotTransform != null)
            {
                Vector3 newPos = Player.CameraPivotTransform.position;
                // Keeps the body's height, so head height never affects the result.
                newPos.y = transform.position.y;
                return newPos;
            }

            return this.transform.position;
        }

        public void MovementStart()
        {
            Player.ResetObjectLayer();

            if (GetCurrentTile() == null) { return; }

            // Re-claims the cached tile and refreshes the HUD and wielder tile id.
            SetCurrentTile(GetCurrentTile());
            GetCurrentTile().SetTilePropsActive();

            if (m_onElevatorTile)
            {
                // Parenting makes the player ride the elevator tile, snapped to its origin.
                transform.SetParent(GetCurrentTile().transform);
                transform.localPosition = Vector3.zero;
            }
        }

        // Get the current tile based on under the player
        public Tile GetCurrentTile()
        {
            if (m_currentTile != null)
            {
                return m_currentTile;
            }

            RaycastHit hit;

            Tile currentTile = null;

            // Test the tiles facing direction first
            if (Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.2f, 0), -transform.up), out hit, 1, (int)Tile.TileMask))
            {
                currentTile = hit.collider.GetComponent<Tile>();
            }
            // The tile is above the player, like an elevator tile, cast from the player instead
            else if (Physics.Raycast(new Ray(transform.position, transform.up), out hit, 1, (int)Player.m_teleportMask))
            {
                // The hit collider may sit on a child of the tile.
                currentTile = hit.collider.GetComponentInParent<Tile>();
            }

            // A miss caches null, so the next call raycasts again.
            m_currentTile = currentTile;
            return m_currentTile;
        }

        public void SetCurrentTile(Tile newTile)
        {
            // If the supplied tile is null, attempt to find the closest tile
            if (newTile == null && !CanGetClosestTile(out newTile))
            {
                return;
            }

            // Get the current tile so we can clear the tileOccupied flag
            Tile oldTile = GetCurrentTile();

            // Begin setting the current tile & grabbing any player info
            m_currentTile = newTile;

            // Release the old tile, if it is ours (after a refused teleport it is the opponent's)
            if (oldTile != null && oldTile.Occupant == Player.Wielder.photonView)
            {
                PunSingleton<TileManager>.Instance?.OccupyTile(oldTile);
            }

            m_currentTile.SetTilePropsActive();
            m_onElevatorTile = m_currentTile.IsElevatorTile;

            PunSingleton<TileManager>.Instance?.OccupyTile(m_currentTile, true, Player.Wielder.photonView);

            MonoSingleton<HUD>.Instance?.SetTrackPosition(m_currentTile.transform.position);
            Player.Wielder.SetCurrentTile(m_currentTile.photonView.viewID);
        }

        // Tries to get the closest tile to the player within a 3 unit radius, ignoring the "upper structure" tiles
        public bool CanGetClosestTile(out Tile newTile)
        {
            // Set the result ref variable
            newTile = null;

            // Get all of the tile colliders around this player
            float closestDistance = float.PositiveInfinity;
            Collider[] nearbyTiles = Physics.OverlapSphere(transform.position, 3 /* max tile distance */, (int)Tile.TileMask);

            // Find the closest tile
            foreach (Collider tileCollider in nearbyTiles)
            {
                Tile finalTile = tileCollider.GetComponent<Tile>();

                // Measures to the tile's pivot, not its collider. On equal distances the first
                // collider found wins.
                float distance = Vector3.Distance(transform.position, finalTile.transform.position);
                if (distance < closestDistance)
                {
                    newTile = finalTile;
                    closestDistance = distance;
                }
            }

            // Return whether or not we found a tile
            return newTile != null;
        }
    }
}
