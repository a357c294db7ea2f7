/*
 * Picks the scene to load from the menu and holds back its activation until set conditions are
 * met. Start connects on Steam and launches StartLoad, which waits for a level name, preloads that
 * scene inactive, keeps a minimum logo time and a one-second fade, and for any level other than
 * Workshop waits for NetworkUtils.ConnectedToGame. The level name comes from SetLevelToLoad, or
 * from the room's R0 property after a room is joined. CoordinateLaunch makes the first listed user
 * host a named room, the second user join it, and any other user create it.
 */
using Photon;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Galvivio.Framework.Logging;

public class NetworkMenu : NetworkMain
{
    [SerializeField]
    [Header("Network Menu")]
    private float m_minimumTimeToShowLogo = 3f;

    /// <summary>
    /// Stays null until SetLevelToLoad is called; StartLoad polls it every frame.
    /// </summary>
    private string m_levelToLoad = null;
    /// <summary>
    /// Room id from CoordinateLaunch, reused each time a failed join is retried.
    /// </summary>
    private string m_calRoomId;
    private float m_startTime;
    
    private static readonly Galvivio.Framework.Logging.Logger Log = L.O.G( typeof( NetworkMenu ) );

    protected override void Start()
    {
        // Only Steam connects here. Start does not call the base, so on other platforms this
        // method makes no connection.
        if( GameControl.Platform.Type == PlatformTypes.Steam )
        {
            ConnectToServer(CloudRegionCode.us);
        }
        StartCoroutine( StartLoad() );
    }

    private IEnumerator StartLoad()
    {
        // The deadline counts from when the coroutine starts, so time spent waiting for a level
        // name counts toward it: if the name arrives at 1.2 s, only 1.8 s more is waited.
        float minimumTimeEnd = Time.timeSinceLevelLoad + m_minimumTimeToShowLogo;
        while ( string.IsNullOrEmpty( m_levelToLoad ) )
        {
            yield return null;
        }
        AsyncOperation o = SceneManager.LoadSceneAsync( m_levelToLoad );
        // Keeps the loaded scene from activating until the fade and connection checks below pass.
        o.allowSceneActivation = false;
        while ( o.isDone )
        {
            yield return new WaitForEndOfFrame();
        }
        if ( Time.timeSinceLevelLoad < minimumTimeEnd )
        {
            yield return new WaitForSeconds( minimumTimeEnd - Time.timeSinceLevelLoad );
        }
        FadeHandler.Instance.FadeOut( 1f );
        yield return new WaitForSeconds( 1f );

        if( m_levelToLoad != "Workshop" )
        {
            // Workshop loads without waiting for a game connection; every other level waits here
            // with no timeout.
            while( !NetworkUtils.ConnectedToGame )
            {
                yield return null;
            }
        }
        o.allowSceneActivation = true;
    }

    public void SetLevelToLoad( string levelName )
    {
        m_levelToLoad = levelName;
    }

    public void CoordinateLaunch( string roomID, params string[] users )
    {
        // With fewer than two users the launch is ignored and m_calRoomId is left unchanged.
        if ( users.Length < 2 )
        {
            return;
        }
        m_calRoomId = roomID;
        StartCoroutine( LaunchWhenPossible( users ) );
    }

    private IEnumerator LaunchWhenPossible( params string[] users )
    {
        if( GameControl.Platform.Type == PlatformTypes.Steam )
        {
            while (!PhotonNetwork.connectedAndReady)
            {
                yield return null;
            }
        }
        
        // users[0] hosts and sets its own level name at once. users[1] joins and gets its level
        // name from R0 in OnJoinedRoom. Any other account creates the room with a new random
        // level.
        if( users.Length > 0 && users[0] == GameControl.Platform.AccountID )
        {
            Levels level = GetRandomLevel();
            SetLevelToLoad( level.ToString() );
            CreateRoom( m_calRoomId, level );
        }
        else if( users.Length > 1 && users[1] == GameControl.Platform.AccountID )
        {
            JoinRoom( m_calRoomId );
        }
        else
        {
            CreateRoom( m_calRoomId, GetRandomLevel() );
        }
    }

    public override void OnConnectedToMaster()
    {
        Log.Debug( String.Empty );
        string playerID = string.IsNullOrEmpty( GameControl.Platform.AccountID ) ? "Unknown" : GameControl.Platform.AccountID;
        SetPlayerInfo( playerID );
        // The base is not called, so no random room is joined; only Steam enters the lobby.
        if( GameControl.Platform.Type == PlatformTypes.Steam )
        {
            PhotonNetwork.JoinLobby();
        }
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        // Daydream returns right after the base call, so its level name is not taken from the room
        // here.
        if (GameControl.Platform.Type == PlatformTypes.Daydream) { return; }

        // Setting the level name releases StartLoad from its first wait.
        SetLevelToLoad( (string)PhotonNetwork.room.customProperties["R0"] );

        PlayerProperty.SetPlayerProperty( "UN", GameControl.UnlockedSpells.Count );
        PlayerProperty.SetPlayerProperty( "G0", false );
        GameControl.Platform.CancelInvoke();
    }

    public override void OnPhotonJoinRoomFailed( object[] codeAndMsg )
    {
        Log.Warning( string.Empty );
        if ( GameControl.Platform.Type == PlatformTypes.Daydream ) { return; }
        // Each failure retries the same room id at once, with no delay or limit, so a guest that
        // tries before the host has created the room keeps trying. Daydream does not retry.
        JoinRoom( m_calRoomId );
    }
}
