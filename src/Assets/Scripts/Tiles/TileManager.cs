/*
 * Tracks the arena's tiles and keeps their occupancy in step across networked players. OccupyTile
 * marks a tile locally, then either sends PunOccupyTile to peers or, when offline or alone, calls
 * PunOccupyTileResponse directly. Peers settle clashes by occupation time and reply with
 * PunOccupyTileResponse, which runs any callback stored under the sent key. After each change,
 * UpdateTileAvailability works out from the local player's active spell which tiles show a
 * teleport beacon or highlight. The name-sorted AllTiles list also fixes the two start tiles at
 * positions 0 and 1, which are used when players join, leave or switch in the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
	[RequireComponent(typeof(PhotonView))]
	public class TileManager : PunSingleton<TileManager>
	{
		#region Editor Fields

		/// <summary>
		/// Read in pairs per material index: even entries feed _TintColor and odd entries feed
		/// _Color (see SetMaterial).
		/// </summary>
		[SerializeField]
		private Color[] m_materialTints;

		#endregion

		#region Public Fields

		public static System.Action OnTilesUpdated;
		public Dictionary<int, int> m_occupiedTiles = new Dictionary<int, int>();
		public static List<Tile> sm_freeTiles = new List<Tile>();
		public static List<Tile> sm_highlightedTiles = new List<Tile>();

		#endregion

		#region Private Fields

		#pragma warning disable 0169, 0649
		private List<Material> m_allMaterials;
		private List<Tile> m_allTiles;
		private PlayerControl m_localPlayer;
		private float m_matchTimeOnOccupyCheck;
		private Transform m_tileParent;
		/// <summary>
		/// Completion callbacks for pending occupy requests, keyed by tile view ID plus multiples
		/// of 10000, so that several requests for one tile can wait at once.
		/// </summary>
		private Dictionary<int, Action<Tile, bool>> m_tileActionCallbacks = new Dictionary<int, Action<Tile, bool>>();
		private static Action<bool, Tile> OccupyCallback;
		#pragma warning restore 0169, 0649

		#endregion

		#region Public Properties

		public List<Tile> AllTiles
		{
			// Built on first use from every Tile in the scene and sorted by object name; while the
			// search finds none, it is repeated on each access. This sort order is what makes
			// entries 0 and 1 the start tiles.
			get 
			{
				if (m_allTiles.IsNullOrEmpty())
				{
					m_allTiles = new List<Tile>();
					m_allTiles.AddRange(FindObjectsOfType<Tile>());
					m_allTiles = m_allTiles.OrderBy((x) => x.name).ToList();
				}

				return m_allTiles;
			}
		}

		public PlayerControl LocalPlayer
		{
			get
			{
				if (m_localPlayer == null)
				{
					m_localPlayer = FindObjectOfType<PlayerControl>();
				}
				return m_localPlayer;
			}
		}

		public Transform TileParent
		{
			get
			{
				if (m_tileParent == null)
				{
					m_tileParent = TileControl.Instance?.transform;
				}

				return m_tileParent;
			}
		}

		#endregion

		#region Lifecycle Methods

		private void OnEnable()
		{
			NetworkMain.OnPlayerConnected += PhotonPlayerConnected;
			NetworkMain.OnPlayerDisconnected += PhotonPlayerDisconnected;

			if (SceneControl.Instance != null)
			{
				SceneControl.Instance.OnMatchEnd += UploadTileStatistics;
			}
		}

		private void OnDisable()
		{
			StopAllCoroutines();
			NetworkMain.OnPlayerConnected -= PhotonPlayerConnected;
			NetworkMain.OnPlayerDisconnected -= PhotonPlayerDisconnected;

			if (SceneControl.Instance != null)
			{
				SceneControl.Instance.OnMatchEnd -= UploadTileStatistics;
			}
		}

		private void Start()
		{
			// Gathers the renderer material of every particle system under each tile so
			// SetMaterial can retint them all; SetMaterial does nothing before this runs.
			m_allMaterials = new List<Material>();

			foreach (var tile in AllTiles)
			{
				var particles = tile.GetComponentsInChildren<ParticleSystem>();
				for (var i = 0; i < particles.Length; i++)
				{
					m_allMaterials.Add(particles[i].GetComponent<Renderer>().material);
				}
			}
		}

		private void PhotonPlayerConnected(PhotonPlayer otherPlayer)
		{
			// Only the master client reconciles tiles for a newcomer.
			if(!PhotonNetwork.isMasterClient)
			{
				return;
			}

			var startTile = GetStartTile(1);

			if (startTile.IsOccupied)
			{
				// If occupied is not by the new player or occupanat is the new player but they are still on the tile
				if ((startTile.OccupantWielder != null || LocalPlayer?.Movement?.GetCurrentTile() == startTile))
				{
					LocalPlayer?.Movement?.ResetPosition();
				}
				else
				{
					// call to effects to deactivate
					if (startTile.m_activeEffectHandlers.Count > 0)
					{
						for (var i = 0; i < startTile.m_activeEffectHandlers.Count; i++)
						{
							startTile.m_activeEffectHandlers[i].ManualDeactivation();
						}
					}
				}
			}

			// Occupy Start Tile
			Wielder opponentWielder = null;
			// When an opponent wielder is found, the start tile is held by its view; otherwise it
			// is occupied with no occupant, which still marks it taken.
			if (PlayerManager.Instance?.CanGetOpponentWielder(out opponentWielder) ?? false)
			{
				OccupyTile(startTile, true, opponentWielder.photonView);
			}
			else
			{
				OccupyTile(startTile, true);
			}

			// ReOccupy Our Current Tile if Not Start Tile
			OccupyTile(LocalPlayer?.Movement?.GetCurrentTile(), true, LocalPlayer?.Wielder?.photonView, null, true);

		}

		private void PhotonPlayerDisconnected(PhotonPlayer otherPlayer)
		{
			// The departing player's TI custom property holds a tile view ID, and that tile is
			// released.
			if (otherPlayer.customProperties["TI"] != null	)
			{
				int viewId = (int)otherPlayer.customProperties["TI"];
				var tile = PhotonView.Find(viewId)?.GetComponent<Tile>();
				OccupyTile(tile, false);
			}

			// if in lobby occupy start tile
			if (PunSingleton<LobbyManager>.Instance != null)
			{
				// In the lobby, the remaining player is moved to start tile 0.
				UpdateLobbyTile(GetStartTile(0));
			}
		}

		private void UploadTileStatistics()
		{
			if(AllTiles.IsNullOrEmpty())
			{
				return;
			}

			// Keys come from each tile's ToString, so two tiles giving the same string would make
			// Add throw; values are each tile's use count.
			Dictionary<string, object> data = new Dictionary<string, object>();

			foreach (var tile in AllTiles)
			{
				data.Add(tile.ToString(), tile.TimesUsed);
			}
			
			WandsAnalytics.RaiseAnalyticsEvent("TileData" + (string)RoomProperty.GetRoomProperty("C8"), data);
		}

		#endregion

		/// <summary>
		/// Hide the teleport beacon on all of the tiles
		/// </summary>
		public void HideTeleportBeacons()
		{
			if (AllTiles.IsNullOrEmpty() || LevelLoader.Instance.IsLoadingLevel)
			{
				return;
			}

			foreach (var tile in AllTiles)
			{
				if (tile == null)
				{
					continue;
				}

				tile.SetTeleportActive(false);
			}
		}

		public void SetMaterial(int materialIndex)
		{
			if (m_allMaterials.IsNullOrEmpty())
			{
				return;
			}

			foreach (var mat in m_allMaterials)
			{
				if (mat.HasProperty("_Color"))
				{
					// Each index selects a pair of tints: for index 2, _Color materials get entry
					// 5 and the rest get _TintColor from entry 4, so the array needs at least 2 *
					// index + 2 entries.
					mat.SetColor("_Color", m_materialTints[1 + (materialIndex * 2)]);
				}
				else
				{
					mat.SetColor("_TintColor", m_materialTints[materialIndex * 2]);
				}
			}
		}

		/// <summary>
		/// Retrieve a random Tile for Elevator-Launched players to land on.
		/// Removes them from the list of unfilled tiles.
		/// </summary>
		public Tile GetRandomTile(List<Tile> excludeTiles, bool blockElevatorTiles = false)
		{
			// Draws from the shared free-tile list and removes the pick, so later calls do not
			// return it unless it is added back.
			if (sm_freeTiles.IsNullOrEmpty())
			{
				return null;
			}

			var destinationTile = GetRandomTile(sm_freeTiles, excludeTiles, blockElevatorTiles);

			if (destinationTile != null)
			{
				sm_freeTiles.Remove(destinationTile);
			}

			return destinationTile;
		}

		private Tile GetRandomTile(List<Tile> tiles, List<Tile> excludeTiles, bool blockElevatorTiles)
		{
			if (tiles.IsNullOrEmpty())
			{
				return null;
			}

			// Works on a copy, so rejected tiles are dropped only from this search and never from
			// the caller's list.
			List<Tile> availableTiles = new List<Tile>();

			availableTiles.AddRange(tiles);

			// The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1
			// can come out.
			Tile landingTile = availableTiles[UnityEngine.Random.Range(0, availableTiles.Count)];

			// A tile that is occupied, excluded or a blocked elevator tile is dropped and the
			// search recurses on the rest; the result is null once none remain.
			if (landingTile.IsOccupied || excludeTiles?.Contains(landingTile) == true || (blockElevatorTiles && landingTile.IsElevatorTile))
			{
				availableTiles.Remove(landingTile);
				if (availableTiles.Count > 0)
				{
					return this.GetRandomTile(availableTiles, excludeTiles, blockElevatorTiles);
				}
				else
				{
                    return null;
				}
			}


            // DO NOT allow Chaos Leap (or similar future spells) to teleport the player into any active AreaEffectHandler that could immediately damage them.
			if (landingTile.IsEffectActive && availableTiles.Count > 3) // Allow space to be small-card-game friendly!
			{
                // With more than three candidates left, a tile under Soil Spikes or Petrifying
                // Prison is skipped and the search retried; with three or fewer, the tile is
                // returned anyway.
                if (landingTile.m_activeEffectHandlers.Exists(aoe => aoe.Spell.Type == Spell.Spell_SoilSpikes)
                    || landingTile.m_activeEffectHandlers.Exists(x => x.Spell.Type == Spell.Spell_PetrifyingPrison))
                {
                    availableTiles.Remove(landingTile);
					return GetRandomTile(availableTiles, excludeTiles, blockElevatorTiles);
                }
            }

			return landingTile;
		}

		#region Public Methods

		/// <summary>
		/// Sometimes multiple tile distances arrive to the same tile at the same time. Avoid that risk with this function.
		/// </summary>
		private void VerifyTileConnections()
		{
			if (PlayerManager.Instance == null || PlayerManager.Instance.AllWielders.IsNullOrEmpty())
			{
				return;
			}

			for (int i = 0; i < PlayerManager.Instance.AllWielders.Count; i++)
			{
				var wielder = PlayerManager.Instance.AllWielders[i];

				if (wielder == null || wielder.photonView == null || wielder.CurrentTile == null)
				{
					continue;
				}

				// Re-occupies each wielder's current tile stamped with the present room time, so
				// the tile's occupant matches where that wielder stands.
				wielder.CurrentTile.Occupy(wielder.photonView, PunSingleton<TimeManager>.Instance.CurrentRoomTime);
			}
		}

		/// <summary>
		/// Returns the associated start tile based on Master Client (0) or not (1).
		/// </summary>
		public Tile GetStartTile(int index)
		{
			// Index 5 becomes 1 and -2 becomes 0; AllTiles must hold at least two tiles or the
			// lookup throws.
			index = Mathf.Clamp(index, 0, 1); // MasterClient = 0, not = 1
			return AllTiles[index];
		}

		/// <summary>
		/// Compares the given tile to the start tiles.
		/// </summary>
		public bool CompareStartTile(Tile tile)
		{
			return AllTiles[0] == tile || AllTiles[1] == tile;
		}

		/// <summary>
		/// Updates every tile's particle and collider status.
		/// </summary>
		public void UpdateTileAvailability()
		{
			if (AllTiles.IsNullOrEmpty())
			{
				return;
			}

			foreach (var tile in AllTiles)
			{
				UpdateSingleTileAvailability(tile, ShouldToggle(tile));
			}
			// Raised once after every tile is refreshed; the single-tile overload does not raise
			// it.
			if(OnTilesUpdated != null)
				OnTilesUpdated();
		}

		/// <summary>
		/// Updates one tile's particle and collider status.
		/// </summary>
		public void UpdateTileAvailability(Tile tile)
		{
			bool enable = ShouldToggle(tile);
			UpdateSingleTileAvailability(tile, enable);
		}

		private void UpdateSingleTileAvailability(Tile tile, bool enable)
		{
			// A tile is highlighted only when it is enabled and is also the local player's
			// highlighted tile.
			tile.SetHighlighted(enable ? LocalPlayer.HighlightedTile == tile : false);
			tile.SetTeleportActive(enable);
		}

		private bool ShouldToggle(Tile tile)
		{
			// Checks run in order and the first that applies decides, so a spell fitting several
			// type tests below takes the earliest branch.
			if (GameControl.Instance.Platform.Type == PlatformType.Spectator)
			{
				return false;
			}

			if (PunSingleton<SceneControl>.Instance?.GameOver == true
				|| LocalPlayer == null
				|| LocalPlayer.Wand == null
				|| LocalPlayer.InputLocked
				)
			{
				return false;
			}

			// If we don't have a selected spell or are currently on the tile, disable teleport/highlight.
			if (LocalPlayer.Wand.ActiveSpell == null || LocalPlayer.Movement.GetCurrentTile() == tile)
			{
				return false;
			}

			// If the user is targeting teleport or a summon spell, they need this tile to be free.
			if (LocalPlayer.Wand.ActiveSpell is Tile_Teleport)
			{
				return !tile.IsOccupied;
			}
			else if (LocalPlayer.Wand.ActiveSpell is SpellBase_Summon) // Spawning within a spell is not allowed.
			{
				return !tile.IsOccupied && !tile.GetEffectEnabled(LocalPlayer.Wand.ActiveSpell as Tile_AreaEffect);
			}
			// Tile effects can be applied to a tile with non-effective tile spells currently applied.
			else if (LocalPlayer.Wand.ActiveSpell is Tile_AreaEffect)
			{
				return !tile.GetEffectEnabled(LocalPlayer.Wand.ActiveSpell as Tile_AreaEffect);
			}
			else if (LocalPlayer.Wand.ActiveSpell is ITileSpell)
			{
				// Any other tile spell enables every tile, except when the spell is Chaos Leap.
				return LocalPlayer.Wand.ActiveSpell.Type != Spell.Spell_ChaosLeap;
			}

			return false;
		}

		/// <summary>
		/// Occupies a tile, checks if it is valid and broadcasts to peers to occupy tile.
		/// </summary>
		public void OccupyTile(Tile tile, bool occupy = false, PhotonView occupant = null, Action<Tile, bool> onOccupyDone = null, bool buffered = false)
		{
			if (GameControl.Instance.Platform.Type == PlatformType.Spectator)
			{
				return;
			}

			if (tile == null)
			{
				return;
			}
			
			int viewId = tile.photonView.viewID;


			// Callbacks are stored only for occupy requests; a callback passed with occupy false
			// is never kept or called.
			if (occupy && onOccupyDone != null)
			{
				// Finds a free key by adding 10000 until unused: with tile view 1005 already
				// pending, the key becomes 11005, and receivers recover the tile with 11005 %
				// 10000 = 1005. This holds only while tile view IDs stay below 10000.
				for(; m_tileActionCallbacks.ContainsKey(viewId); viewId += 10000) {}
				m_tileActionCallbacks.Add(viewId, onOccupyDone);
			}

			// The local tile changes at once, before any peer confirms; a peer's refusal is
			// applied later in PunOccupyTileResponse.
			if (occupy)
			{
				tile.Occupy(occupant, PunSingleton<TimeManager>.Instance.CurrentRoomTime);
			}
			else
			{
				tile.UnOccupy();
			}

			if(NetworkUtils.ConnectedToGame && PhotonNetwork.room.playerCount > 1)
			{
				// Buffered RPCs also reach players who join later.
				photonView.RPC("PunOccupyTile", buffered ? PhotonTargets.OthersBuffered : PhotonTargets.Others, viewId, occupy, PunSingleton<TimeManager>.Instance?.CurrentRoomTime, occupant?.viewID ?? -1);
			}
			else
			{
				// When offline or alone, the request counts as accepted at once, so the callback
				// fires with true.
				PunOccupyTileResponse(viewId, true, occupy, PunSingleton<TimeManager>.Instance.CurrentRoomTime, occupant?.viewID ?? -1);
			}
			UpdateTileAvailability();
		}

		[PunRPC]
		private void PunOccupyTile(int tileView, bool occupy, float timeOccupied, int occupantView)
		{
			if (GameControl.Instance.Platform.Type == PlatformType.Spectator)
			{
				return;
			}

			// The modulo strips the callback offset added in OccupyTile.
			var tile = PhotonView.Find(tileView % 10000)?.GetComponent<Tile>();
			if (tile == null)
			{
				return;
			}

			// For checking whether the tile is already occupied at different times: let's make sure we are not allowing them to occupy at the same time.
			if (tile.IsOccupied && occupy)
			{
				bool almostEquals = tile.TimeOccupied.AlmostEquals(timeOccupied, 0.016f);
				// This reads as (near-equal times and local wielder not on the master) or (times
				// differ and the local stamp is later). Local 12.000 against incoming 12.010 is
				// near-equal, so only the non-master side refuses; local 12.5 against incoming
				// 12.0 is refused. A refusal carries the current occupant so the requester can
				// adopt it.
				if (almostEquals && !LocalPlayer.Wielder.photonView.owner.isMasterClient || !almostEquals && (tile.TimeOccupied > timeOccupied))
				{
					photonView.RPC("PunOccupyTileResponse", PhotonTargets.Others, tileView, false, occupy, timeOccupied, tile.Occupant?.viewID ?? -1);
					UpdateTileAvailability();
					return;
				}
			}
			
			if (occupy)
			{
				tile.Occupy(PhotonView.Find(occupantView), timeOccupied);
			}
			else
			{
				tile.UnOccupy();
			}

			UpdateTileAvailability();
			// Acceptance is echoed back with the requester's occupant, which lets the requester
			// run its stored callback.
			photonView.RPC("PunOccupyTileResponse", PhotonTargets.Others, tileView, true, occupy, timeOccupied, occupantView);
		}

		[PunRPC]
		private void PunOccupyTileResponse(int tileView, bool sucessfullyOccupied, bool occupy, float timeOccupied, int occupantView)
		{
			if (GameControl.Instance.Platform.Type == PlatformType.Spectator)
			{
				return;
			}

			var tile = PhotonView.Find(tileView % 10000)?.GetComponent<Tile>();
			if (tile == null)
			{
				return;
			}

			// Only the client that stored a callback under this exact key reacts here; others just
			// refresh.
			if (m_tileActionCallbacks.ContainsKey(tileView))
			{
				Action<Tile, bool> callbackAction = m_tileActionCallbacks[tileView];
				// Removed before invoking, so the callback can issue a new request for the same
				// tile and reuse the key.
				m_tileActionCallbacks.Remove(tileView);

				// On a refused occupy, the tile takes the occupant the peer reported and the
				// callback receives false.
				if (occupy && !sucessfullyOccupied)
				{
					tile.Occupy(PhotonView.Find(occupantView), timeOccupied);
					callbackAction?.Invoke(tile, false);
					UpdateTileAvailability();
					return;
				}

				callbackAction?.Invoke(tile, sucessfullyOccupied);
			}

			UpdateTileAvailability();
		}

		/// <summary>
		/// In a match scene, tiles return to no local rotation; in the lobby, each is turned a
		/// further 180 degrees about Y, so two lobby calls restore the original facing. If both
		/// singletons exist, the reset runs before the flip.
		/// </summary>
		public void SetStartingTilesRotation()
		{
			if (PunSingleton<SceneControl>.Instance != null)
			{
				foreach (var tile in AllTiles)
				{
					if(tile.transform.localRotation != Quaternion.identity)
					{
						tile.transform.localRotation = Quaternion.identity;
					}
				}
			}
			
			if (PunSingleton<LobbyManager>.Instance != null)
			{
				foreach(var tile in AllTiles)
				{
					tile.transform.localRotation *= Quaternion.Euler(Vector3.up * 180);
				}
			}

		}

		public void UpdateLobbyTileParentRotation()
		{
			if (PunSingleton<LobbyManager>.Instance != null)
			{
				// The master client keeps the tile parent unrotated; every other client turns it
				// 180 degrees.
				TileParent.localRotation = PhotonNetwork.isMasterClient ? Quaternion.identity : Quaternion.Euler(0, 180, 0);
			}
		}

		#endregion

		// when in lobby occupied start position follows master client
		private void UpdateLobbyTile(Tile tile)
		{
			// Returns early outside the lobby or when the player already stands on the tile. The
			// current tile is set before the coroutine starts, so repeat calls for that tile
			// during the fade do nothing.
			if (PunSingleton<LobbyManager>.Instance == null || LocalPlayer == null || LocalPlayer.Movement.GetCurrentTile() == tile)
			{
				return;
			}

			LocalPlayer.Movement.SetCurrentTile(tile);
			StartCoroutine(SwitchTile(tile));
		}

		private IEnumerator SwitchTile(Tile tile)
		{
			// Locks input, fades to black over 0.25 s, rotates the tile parent and player while
			// the screen is dark, fades back over 0.25 s and unlocks input; one WaitForSeconds
			// serves both waits.
			WaitForSeconds wait = new WaitForSeconds(0.25f);
			LocalPlayer.ToggleInputActive(false, false);
			FadeHandler.Instance.FadeOut(0.25f, Color.black);
			yield return wait;
			UpdateLobbyTileParentRotation();
			LocalPlayer.MatchTileRotation();
			FadeHandler.Instance.FadeIn(0.25f);
			yield return wait;
			LocalPlayer.ToggleInputActive(true, false);
		}
	}
}
