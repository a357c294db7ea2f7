/*
 * Tracks the wielders in a networked room of at most two players, spawns the local wielder or a
 * spectator, and writes player summaries to room properties. Photon connect and disconnect events
 * update the player count and the slash-separated master/client pairs stored in the room; the
 * master client writes them except after a disconnect, which forces the write. Wielders register
 * through AddWielder and RemoveWielder, and the list is kept master-first so list positions act as
 * player indices. At match end UpdateWielderMatchStatsAndVerifyWinnerID compares per-player HP and
 * damage properties to choose the winner.
 */
namespace Assets.Scripts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Assets.Scripts.Enums;
    using Assets.Scripts.Network;
    using Assets.Scripts.Player;
    using Assets.Scripts.Spells;
    using Assets.Scripts.Spells.Defense;
    using Assets.Scripts.Tiles;
    using Assets.Scripts.Utils;
    using Assets.Scripts.Wand;

    public class PlayerManager : MonoBehaviour
    {
        #region Singleton

        private static PlayerManager sm_instance;
        /// <summary>
        /// Lazily finds a PlayerManager already in the scene. If there is none, it creates a
        /// GameObject named "_PlayerManager" and adds one, so the getter never returns null.
        /// </summary>
        public static PlayerManager Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = FindObjectOfType<PlayerManager>();
                    if (sm_instance == null)
                    {
                        var g = new GameObject("_" + typeof (PlayerManager).Name);
                        sm_instance = g.AddComponent<PlayerManager>();
                    }
                }

                return sm_instance;
            }
        }

        #endregion Singleton

        #region Fields

        #region Delegates

        /// <summary>
        /// Invoked from AddWielder after a new wielder is added and the list is re-sorted.
        /// </summary>
        public Action<Wielder> OnWielderSpawned;

        /// <summary>
        /// Invoked from PlayerSpawned once the local player control is recorded.
        /// </summary>
        public Action<PlayerControl> OnPlayerControlSpawned;

        #endregion Delegates

        /// <summary>
        /// UpdateWielderList replaces this list with a new one, so a list obtained from AllWielders
        /// earlier does not see later changes.
        /// </summary>
        private List<Wielder> m_allWielders = new List<Wielder>();

        #endregion Fields

        #region Properties

        public Spectator LocalSpectator { get; set; }

        public PlayerControl LocalPlayer { get; private set; }

        public bool IsGameFull
        {
            // Counts players from the room property, not registered wielders, so the game can be
            // full before both wielders have spawned.
            get { return this.PlayerCount >= 2; }
        }

        public bool IsEveryoneAvailable
        {
            // True only once every counted player has a registered wielder; for example, 2 players
            // with 1 wielder gives false.
            get { return this.PlayerCount == this.WielderCount; }
        }

        public int PlayerCount
        {
            // The count lives in room property "C4", so every client reads the value the writing
            // client set in UpdateRoomProperties.
            get { return (int) RoomProperty.GetRoomProperty("C4"); }
            set { RoomProperty.SetRoomProperty("C4", value); }
        }

        public int WielderCount
        {
            get { return this.AllWielders.Count; }
        }

        public List<Wielder> AllWielders
        {
            get { return this.m_allWielders; }
        }

        public bool IsWinner { get; private set; }

        public Wielder Winner { get; private set; }

        public int WinnerIndex
        {
            // Returns a 1-based position in the master-first list. For example, if the client's
            // wielder at list index 1 won, this gives 2; it gives -1 with no winner or a winner
            // that is not listed.
            get { return this.Winner != null && this.AllWielders.Contains(this.Winner) ? this.AllWielders.IndexOf(this.Winner) + 1 : -1; }
        }

        public int HighestDamageDealerId { get; private set; }

        #endregion Properties

        #region Behavior

        private void OnEnable()
        {
            NetworkMain.OnPlayerConnected += this.PhotonPlayerConnected;
            NetworkMain.OnPlayerDisconnected += this.PhotonPlayerDisconnected;
        }

        private void OnDisable()
        {
            // Stopping coroutines here also cancels a pending SpawnPawn wait.
            this.StopAllCoroutines();
            NetworkMain.OnPlayerConnected -= this.PhotonPlayerConnected;
            NetworkMain.OnPlayerDisconnected -= this.PhotonPlayerDisconnected;
        }

        private void Start()
        {
            // Only the master client publishes the initial room properties.
            if (PhotonNetwork.isMasterClient)
                this.UpdateRoomProperties();
        }

        #endregion Behavior

        #region Methods

        public void KickOpponentWielder()
        {
            var w = this.GetOpponentWielder();
            if (w == null) return;
            // Does nothing when GetOpponentWielder finds no opponent, for example with fewer than
            // two wielders.
            PunSingleton<NetworkMain>.Instance.KickPhotonPlayer(w.Owner);
        }

        private void PhotonPlayerConnected(PhotonPlayer otherPlayer)
        {
            // Only the master reacts to joins: it plays the sound, republishes the room properties
            // and clears duplicates.
            if (!PhotonNetwork.isMasterClient) return;
            PunSingleton<SoundManager>.Instance?.PlayLocalSound("opponent_enters");
            this.UpdateRoomProperties();

            if (this.LocalPlayer?.Wand == null || this.LocalPlayer.Wand.m_availableSpells.IsNullOrEmpty())
                return;
            // Any Spell_DevilsTwins on the local wand has its duplicates cleared when an opponent
            // joins.
            foreach (var spell in this.LocalPlayer.Wand.m_availableSpells)
            {
                if (spell is Spell_DevilsTwins)
                    (spell as Spell_DevilsTwins).ClearDuplicates();
            }
        }

        private void PhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            // Runs on every client; null entries are skipped before each wielder is notified.
            foreach (var wielder in this.AllWielders)
            {
                if (wielder == null) continue;
                wielder.OnPlayerDisconnect();
            }

            this.LocalPlayer?.ToggleInputActive(true);
            // force bypasses the master-client check, so the client that receives the disconnect
            // rewrites the room properties.
            this.UpdateRoomProperties(true);
        }

        /// <summary>
        /// With one active player it stores the platform type in "C7" and writes summaries with an
        /// empty second slot. With two or more it connects voice chat and uses only the first two
        /// players. With none, only the player count is set to 0.
        /// </summary>
        private void UpdateRoomProperties(bool force = false)
        {
            if (!force && !PhotonNetwork.isMasterClient)
                return;

            var pList = NetworkMain.Instance.GetActivePlayers();
            this.PlayerCount = pList.Count;
            // Wielder indices are refreshed after the count changes.
            this.LocalPlayer?.Wielder?.UpdateIndex();

            if (pList.Count == 1)
            {
                RoomProperty.SetRoomProperty("C7", (int)GameControl.Instance.Platform.Type);
                this.SetRoomProperty(pList[0], null);
            }
            else if (pList.Count > 1)
            {
                GameControl.Instance.ConnectVoip();
                this.SetRoomProperty(pList[0], pList[1]);
            }
        }

        private void SetRoomProperty(
            PhotonPlayer master,
            PhotonPlayer client)
        {
            // Each room property holds a master/client pair. For example, master "A" with no
            // client gives "A/".
            var playerNames = string.Format("{0}/{1}", master.name, client != null ? client.name : string.Empty);
            RoomProperty.SetRoomProperty("P1", playerNames);

            var name = new[] { string.Empty, string.Empty };
            var stats = new[] { string.Empty, string.Empty };
            var designs = string.Empty;

            for (var i = 0; i < 2; i++)
            {
                var p = i == 0 ? master : client;
                if (p == null) continue;

                // Each entry has the form RK-EL; for example, RK 3 and EL 1200 give "3-1200". A
                // missing client leaves its slot empty.
                name[i] = string.Format("{0}-{1}", (int)PlayerProperty.GetPlayerProperty("RK", p), (int)PlayerProperty.GetPlayerProperty("EL", p));
                stats[i] = string.Format("{0}", (int)PlayerProperty.GetPlayerProperty("PL", p));
                designs += (string)PlayerProperty.GetPlayerProperty("P2", p);
                // The slash is added after the master's value whether or not a client exists, so
                // with no client designs ends with "/".
                if (i == 0) designs += "/";
            }

            var rs = string.Format("{0}/{1}", name[0], name[1]);
            RoomProperty.SetRoomProperty("P2", rs);

            var ws = string.Format("{0}/{1}", stats[0], stats[1]);
            RoomProperty.SetRoomProperty("P3", ws);

            RoomProperty.SetRoomProperty("P4", designs);

            var p1Dt = (int) PlayerProperty.GetPlayerProperty("C1", master);
            // A missing client counts as 0, giving values such as "5/0".
            var p2Dt = client != null
                ? (int)PlayerProperty.GetPlayerProperty("C1", client)
                : 0;

            var tDt = string.Format("{0}/{1}", p1Dt, p2Dt);
            RoomProperty.SetRoomProperty("P5", tDt);

            var p1St = (int) PlayerProperty.GetPlayerProperty("C3", master);
            var p2St = client != null
                ? (int)PlayerProperty.GetPlayerProperty("C3", client)
                : 0;

            var tSt = string.Format("{0}/{1}", p1St, p2St);
            RoomProperty.SetRoomProperty("P6", tSt);
        }

        public void SpawnPlayer(string path = null)
        {
            // The delay is 0.1 s for a connected master, 0.5 s for a connected client and 0.01 s
            // when not connected to a game.
            SpawnPlayer(NetworkUtils.ConnectedToGame ? PhotonNetwork.isMasterClient ? 0.1f : 0.5f : 0.01f, path);
        }

        public void SpawnPlayer(float delay, string path = null)
        {
            // Once PlayerSpawned has recorded a local player, further spawn calls do nothing.
            if (this.LocalPlayer != null)
                return;
            if (string.IsNullOrEmpty(path))
                path = "Wielder";
            // Without an enabled NetworkMain the pawn is instantiated locally and no coroutine is
            // used.
            if (PunSingleton<NetworkMain>.Instance == null || PunSingleton<NetworkMain>.Instance.enabled == false)
                this.SpawnPawnOffline(path);
            else
            {
                // Any earlier spawn coroutine is stopped so only one SpawnPawn runs at a time.
                this.StopAllCoroutines();
                this.StartCoroutine(this.SpawnPawn(delay, path));
            }
        }

        private void SpawnPawnOffline(string path)
        {
            if (PhotonNetwork.connected)
                PhotonNetwork.Disconnect();
            if (TileManager.Instance == null)
                return;
            // Clamp01 turns the wielder count into start tile 0 when there are no wielders and
            // tile 1 otherwise; for example, 3 wielders give tile 1.
            var spawn = TileManager.Instance.GetStartTile((int)Mathf.Clamp01(this.WielderCount)).transform;
            Instantiate(Resources.Load(path), spawn.position, Quaternion.identity);
        }

        private IEnumerator SpawnPawn(
            float delay,
            string path)
        {
            var wait = new WaitForSeconds(delay);
            yield return wait;

            // Waits each frame until a room is joined before reading room and player properties.
            while (PhotonNetwork.room == null)
                yield return null;

            // Checked again because a local player may have been recorded while waiting.
            if (this.LocalPlayer != null)
                yield break;
            // The local player property "WI" decides between spawning a networked wielder and a
            // spectator.
            if ((bool)PlayerProperty.GetPlayerProperty("WI"))
            {
                if (PunSingleton<NetworkMain>.Instance.GetRoomIsFull())
                {
                    GameControl.Instance.LeaveGame(0.1f);
                    yield break;
                }

                if (TileManager.Instance == null)
                    yield break;

                TileManager.Instance.UpdateLobbyTileParentRotation();
                var spawn = TileManager.Instance.GetStartTile(PunSingleton<NetworkMain>.Instance.GetActivePlayerIndex()).transform;
                // The networked instance is stored as the local Photon player's TagObject.
                PhotonNetwork.player.TagObject = PhotonNetwork.Instantiate(path, spawn.position, Quaternion.Euler(Vector3.forward), 0);
            }
            else
            {
                // A spectator waits until every counted player has a wielder, then a further 0.5
                // s.
                while (this.WielderCount != this.PlayerCount)
                    yield return null;
                yield return new WaitForSeconds(0.5f);

                // The spectator is instantiated locally only, not through PhotonNetwork.
                Instantiate(Resources.Load("Spectators/Spectator"), Vector3.zero, Quaternion.identity);
            }
        }

        /// <summary>
        /// Alone in the room, the local wielder wins. Otherwise the unique HP leader replaces
        /// winnerViewId, and room property "G1" gets the unique damage leader or -1. On an HP tie
        /// the caller's winnerViewId stays as passed in.
        /// </summary>
        public void UpdateWielderMatchStatsAndVerifyWinnerID(ref int winnerViewId)
        {
            if (this.PlayerCount == 1)
            {
                winnerViewId = this.LocalPlayer.Wielder.ViewID;
                RoomProperty.SetRoomProperty("G1", winnerViewId);
            }
            else
            {
                this.UpdateWielderList();
                var damageWinnerId = -1;
                var hpWinnerId = -1;
                var damageMax = 0;
                var hpMax = 0;

                foreach (var w in this.AllWielders)
                {
                    var p = w.Owner;

                    var playerHp = (int) PlayerProperty.GetPlayerProperty("HP", p);
                    var playerDmg = (int) PlayerProperty.GetPlayerProperty("DD", p);

                    // A value equal to the current maximum clears the leader to -1. For example,
                    // HP 50 then 50 gives 50 then a tie, so -1; 0 and 0 tie against the starting
                    // maximum of 0.
                    if (playerHp == hpMax)
                    {
                        hpMax = playerHp;
                        hpWinnerId = -1;
                    }
                    else if (playerHp > hpMax)
                    {
                        hpMax = playerHp;
                        hpWinnerId = w.ViewID;
                    }

                    if (playerDmg == damageMax)
                    {
                        damageMax = playerDmg;
                        damageWinnerId = -1;
                    }
                    else if (playerDmg > damageMax)
                    {
                        damageMax = playerDmg;
                        damageWinnerId = w.ViewID;
                    }
                }

                // Damage is written before the HP check, so "G1" is set even when winnerViewId
                // stays unchanged.
                RoomProperty.SetRoomProperty("G1", damageWinnerId);
                if (hpWinnerId >= 0)
                {
                    winnerViewId = hpWinnerId;
                }
            }
        }

        public void PlayerSpawned(PlayerControl playerControl)
        {
            // Setting LocalPlayer here makes later SpawnPlayer calls return early.
            this.LocalPlayer = playerControl;
            this.OnPlayerControlSpawned?.Invoke(playerControl);
        }

        public void AddWielder(Wielder w)
        {
            // Null and duplicate wielders are ignored, so the event fires once per wielder.
            if (w == null || this.AllWielders.Contains(w))
                return;
            this.m_allWielders.Add(w);
            this.UpdateWielderList();
            this.OnWielderSpawned?.Invoke(w);
            // A local spectator gets a fresh array of the re-sorted list.
            if (this.LocalSpectator != null)
                this.LocalSpectator.UpdateView(this.AllWielders.ToArray());
        }

        public void RemoveWielder(Wielder w)
        {
            if (!this.m_allWielders.Contains(w))
                return;
            this.m_allWielders.Remove(w);
            this.UpdateWielderList();
            if (this.LocalSpectator != null)
                this.LocalSpectator.UpdateView(this.AllWielders.ToArray());
        }

        public void UpdateWielderList()
        {
            // Drops null entries and sorts the wielder whose owner is master client first.
            // OrderByDescending on a bool puts true before false, and the sort is stable, so
            // others keep their order.
            this.m_allWielders =
                this.AllWielders.Where(item => item != null)
                    .OrderByDescending(x => x.Owner.isMasterClient).ToList();
        }

        public Wielder GetOpponentWielder()
        {
            // Returns the first wielder not owned locally, so a local player needs at least two
            // wielders to have an opponent.
            if (this.AllWielders.Count < 2)
                return null;

            for (var i = 0; i < this.AllWielders.Count; i++)
            {
                if (this.AllWielders[i].Owner.isLocal)
                    continue;
                return this.AllWielders[i];
            }

            return null;
        }

        public bool CanGetOpponentWielder(out Wielder opponent)
        {
            opponent = null;
            if (this.LocalPlayer == null || this.LocalPlayer.Wielder == null)
                return false;

            return this.CanGetOpponentWielder(this.LocalPlayer.Wielder.ViewID, out opponent);
        }

        public bool CanGetOpponentWielder(int viewId, out Wielder opponent)
        {
            this.UpdateWielderList();
            // Returns the first wielder whose ViewID differs from viewId; the list is re-sorted
            // first, so this is the master's wielder when it qualifies.
            opponent = this.AllWielders.Find(w => w.ViewID != viewId);
            return opponent != null;
        }

        public bool CanGetOpponent(out Wielder opponent, Wielder wielder, bool includePassive)
        {
            opponent = null;
            // includePassive searches every Wielder object in the scene instead of the registered
            // list.
            var objsWithTag = includePassive ? FindObjectsOfType<Wielder>() : this.AllWielders.ToArray();
            if (objsWithTag.Length < 2)
                return false;
            foreach (var t in objsWithTag)
            {
                if (t == wielder)
                    continue;
                // There is no break, so the last wielder other than the given one becomes the
                // opponent.
                opponent = t;
            }
            return opponent != null;
        }

        public void SetWinnerWielder(Wielder winner)
        {
            this.Winner = winner;
            // When there is no local player, IsWinner is true only if winner is null.
            this.IsWinner = winner == this.LocalPlayer?.Wielder;
        }

        public void HighlightAll()
        {
            // Highlighting applies only to spectators; wielders without a Dummy are skipped.
            if (this.LocalSpectator == null)
                return;
            foreach (var w in this.AllWielders)
            {
                if (w.Dummy == null)
                    continue;
                // Armored wielders are highlighted yellow, others red.
                w.Dummy.SetMaterial(DummyMaterialType.Highlight, w.IsArmorActive ? Color.yellow : Color.red, false);
            }
        }

        public bool CanRetrievePlayerTf(out Wielder wielder, int playerIndex)
        {
            wielder = null;
            // playerIndex is 1-based and must lie in 1..WielderCount; for example, with 2
            // wielders, index 3 returns false.
            if (playerIndex > this.WielderCount || playerIndex <= 0)
                return false;
            foreach (var w in this.AllWielders)
            {
                if (w.Dummy == null || w.GetIndex() != playerIndex)
                    continue;
                wielder = w;
                break;
            }
            return wielder != null;
        }
        #endregion Methods
    }
}
