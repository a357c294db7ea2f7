/*
 * Reacts to Photon room events during a match. A joining wielder resets match flags, the HUD and
 * the start tile and raises the player count. A leaving wielder either ends a running match,
 * returns the scene to waiting for an opponent, or turns off rematch, and then frees its tile.
 * Connection failures store a message in DisconnectCause and go through EndGame, which stops input
 * and movement and shows the end menu.
 */
using Galvivio.Framework.Logging;
using UnityEngine;

public class NetworkScene : NetworkMain
{
    private static readonly Logger Log = L.O.G(typeof(NetworkScene));

    public override void OnJoinedRoom()
    {
        Log.Debug();
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);

        // If host, remove RPCs created by disconnected opponent
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.RemoveRPCs(SoundManager.Instance.photonView);
        }

        // Only players whose WIELDER property is true go on to change match state.
        if (!(bool)newPlayer.customProperties[PlayerProperty.WIELDER]) return;
        if (!SceneControl.Instance) return;

        SoundManager.Instance.PlayLocalSound("opponent_enters");

        // PlayerCount rises once for each joining wielder; the disconnect handler lowers it only
        // in the branch with no running match, no countdown and no open end menu.
        ++SceneControl.Instance.PlayerCount;
        Log.Debug("Player count: " + SceneControl.Instance.PlayerCount);

        SceneControl.Instance.GameOver = false;
        SceneControl.Instance.MatchStarted = false;
        FadeHandler.Instance.FadeIn(0.2f, false);
        SceneControl.Instance.HUD.ResetHUD();

        var newPlayerStartTile = SceneControl.Instance.GetStartTile();

        // When the start tile handed out is already taken and a wielder exists, OccupyTile is
        // called first with -1 and then without it, and the first wielder is sent back to its
        // start position.
        if (newPlayerStartTile.IsOccupied && SceneControl.sm_allWielders.Count > 0)
        {
            SceneControl.Instance.OccupyTile(newPlayerStartTile.photonView.viewID, -1);
            SceneControl.Instance.OccupyTile(newPlayerStartTile.photonView.viewID);
            SceneControl.sm_allWielders[0].Player.Movement.ResetPosition();
        }
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);

        // If host, remove RPCs created by disconnected client
        if (PhotonNetwork.isMasterClient && otherPlayer != null)
        {
            PhotonNetwork.RemoveRPCs(otherPlayer);
            PhotonNetwork.RemoveRPCs(SoundManager.Instance.photonView);
        }

        if (!SceneControl.Instance || SceneControl.Instance.LocalSpectator || otherPlayer == null)
            return;

        // This check runs before the bool cast below, so a player with no WIELDER entry is
        // skipped.
        if (otherPlayer.customProperties[PlayerProperty.WIELDER] == null)
            return;

        if (!(bool)otherPlayer.customProperties[PlayerProperty.WIELDER])
            return;

        Log.Debug("Disconnected player was active player, player count: " + SceneControl.Instance.PlayerCount);

        // A running match or active countdown ends in favour of the local wielder, or of any
        // Wielder found when there is no local player. Before a match, with the end menu closed,
        // the scene goes back to waiting. With the end menu open, rematch is turned off.
        if (SceneControl.Instance.MatchStarted || CountdownHandler.Instance.IsCountdownActive)
        {
            SceneControl.Instance.EndMatch(SceneControl.Instance.LocalPlayer ? SceneControl.Instance.LocalPlayer.Wielder : FindObjectOfType<Wielder>());
            SceneControl.Instance.HUD.UpdateRematchMessage(HUD.EndMessages.Opponent);
        }
        else if (!SceneControl.Instance.HUD.IsEndMenuActive)
        {
            SceneControl.Instance.PlayerCount--;
            CountdownHandler.Instance.UpdateStatus(CountdownHandler.CountdownEvents.WarmupEnd, true);
            SceneControl.Instance.StartWaitForOpponent(false);
            SceneControl.Instance.HUD.ShowNotification(
                string.Format("{0}\nWaiting for new opponent.", SceneControl.Instance.HUD.HasOpponentLeft ? "Opponent retreated to their Workshop." : "Opponent disconnected."), 5, 0.01f, CountdownHandler.CountdownEvents.None);

        }
        else
        {
            SceneControl.Instance.HUD.ToggleRematchBtn(false);
            SceneControl.Instance.HUD.UpdateRematchMessage(HUD.EndMessages.OpponentLeft);
        }

        // TILE holds the tile's view ID, which is cleared with the same -1 form of OccupyTile used
        // on join.
        if (otherPlayer != null && otherPlayer.customProperties[PlayerProperty.TILE] != null)
            SceneControl.Instance.OccupyTile((int)otherPlayer.customProperties[PlayerProperty.TILE], -1);

        if (SceneControl.Instance.LocalPlayer)
            SceneControl.Instance.LocalPlayer.OnPlayerDisconnect();
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        DisconnectCause = string.Format("Connection failed due to '{0}'!", cause.ToString());
        Log.Error("Connection fail cause {0}", cause.ToString());
        EndGame(HUD.EndStates.ConnectionClient);
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        DisconnectCause = string.Format("Server issue: '{0}'!", cause.ToString());
        Log.Error("Connection fail cause {0}", cause.ToString());
        EndGame(HUD.EndStates.ConnectionServer);
    }

    /// <summary>
    /// Returns early without a scene controller and HUD; otherwise it disables local controls,
    /// pauses every Move in the scene and opens the end menu for the given state.
    /// </summary>
    void EndGame(HUD.EndStates endState)
    {
        if (!SceneControl.Instance || !SceneControl.Instance.HUD) return;

        if (SceneControl.Instance.LocalPlayer)
            SceneControl.Instance.LocalPlayer.SetControlsActive(false);

        var mvList = FindObjectsOfType<Move>();
        for (int i = 0; i < mvList.Length; ++i)
            mvList[i].PauseMovement();

        SceneControl.Instance.HUD.SetEndMenuActive(true, endState);
    }
}
