/*
 * Drives matchmaking from the crib scene. It always connects to the us region, joins the lobby on
 * reaching the master server, and answers Mirror.onStartMatch by joining a random room or by
 * hosting a room named after the local account id. On joining a room it loads the level stored
 * under R0, unless R2 is 2 or more; in that case it goes through SceneLoaded, which leaves the
 * room. UpdatePrivateMatches reconnects, waits for the lobby, turns the lobby room list into
 * UI_Mirus friend entries, and then sets m_friendListUpdated. A scene load while a room is held
 * leaves that room; a scene load while connected without a room disconnects and reconnects 0.1
 * seconds later.
 */
using Photon;
using UnityEngine;
using System.Collections.Generic;
using Galvivio.Framework.Logging;

public class NetworkCrib : NetworkMain
{
	
	[Header("Workshop Network")]
    public bool m_friendListUpdated;

    private static readonly Galvivio.Framework.Logging.Logger Log = L.O.G( typeof( NetworkCrib ) );

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribed here and removed in OnDisable, so a re-enabled component never holds two
        // handlers for the same event.
        Mirror.onStartMatch += OnMatchStart;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Mirror.onStartMatch -= OnMatchStart;
    }

    private void OnMatchStart(JoinStates joinState, Levels selectedLevel)
    {
		switch( joinState )
        {
			case JoinStates.Ranked:
				JoinRandomRoom( selectedLevel );
				break;
			case JoinStates.HostPvt:
				// The room is named after the local account id, and CreateRoom marks it with R1 =
				// 0. IterateOculus lists a room when its name is in the friend-name list, so this
				// name is what lets friends see the hosted room.
				CreateRoom( GameControl.Platform.AccountID, selectedLevel );
				break;
			case JoinStates.JoinPvt:
				break;
		}
    }

    protected override void Start()
    {
        // Replaces the base Start entirely, so its workshop and crib checks do not apply here.
        // SceneLoaded also calls this method by name through Invoke.
        ConnectToServer( CloudRegionCode.us );   
    }

    public override void OnConnectedToMaster()
    {
        Log.Debug( string.Empty );
        // Joining the lobby supplies the room list that CheckRooms reads, and UpdatePrivates waits
        // for the JoinedLobby state. Unlike the base handler, this one joins no random room.
        PhotonNetwork.JoinLobby();
        // Falls back to "Unknown" when the platform has no account id, so the Photon player name
        // is never empty.
        string playerID = string.IsNullOrEmpty( GameControl.Platform.AccountID ) ? "Unknown" : GameControl.Platform.AccountID;
        SetPlayerInfo( playerID );
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
    }

    public override void OnJoinedRoom()
    {
        // The base call pauses the message queue and leaves the lobby before the room properties
        // are read.
        base.OnJoinedRoom();

        PlayerProperty.SetPlayerProperty( "UN", GameControl.UnlockedSpells.Count );
        PlayerProperty.SetPlayerProperty( "G0", false );
        PlayerProperty.SetPlayerProperty( "G2", false );
        // GetRoomOptions creates every room with R2 = 1, so a value of 2 or more was written after
        // creation. The early exit reuses SceneLoaded on the current scene; because a room is
        // held, that leaves the room and hides the blackboard.
        if((int)RoomProperty.GetRoomProperty( "R2" ) >= 2) // Match already started
		{
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage( new string[] { "Join match failed\nRoom is full" } );
            SceneLoaded( UnityEngine.SceneManagement.SceneManager.GetActiveScene(), UnityEngine.SceneManagement.LoadSceneMode.Single );
            return;
        }
        // Reached only once the room is accepted. CancelInvoke with no arguments cancels every
        // pending Invoke on the platform object.
        GameControl.Platform.CancelInvoke();

        string levelToLoad = ((string)PhotonNetwork.room.customProperties["R0"]);
        if(MonoSingleton<UI_Mirus>.Instance != null )
        {
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage( new string[] { string.Format( "Starting match on:\n{0}", levelToLoad ) } );
        }

        // R0 holds the level name that GetRoomOptions wrote from the Levels value when the room
        // was created.
        LevelLoader.Instance.LoadLevel( levelToLoad, 3.0f );
        if (Mirror.Instance != null)
		{
			// The portal sound is handed to the loader and re-parented under it before playing, so
			// it is no longer a child of the mirror object.
			LevelLoader.Instance.LoadSound = Mirror.Instance.m_portalMatchStart;
			Mirror.Instance.m_portalMatchStart.transform.SetParent( LevelLoader.Instance.transform );
			Mirror.Instance.m_portalMatchStart.Play();
		}
    }

    public override void SceneLoaded( UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadMode )
    {
        // The branch depends on whether a room is still held: if so, SC is reset to 0,
        // leaderboards and music are reloaded, and the room is left.
        bool inMainRoom = ( PhotonNetwork.room != null );
        if( inMainRoom )
        {
            PlayerProperty.SetPlayerProperty( "SC", 0);
            GameControl.Instance.Leaderboards.Load();
            SoundManager.Instance.PlayMusic();
            // Leave the match if we're back in the crib
            PhotonNetwork.LeaveRoom();
        }
        else if( PhotonNetwork.connected )
        {
            // Connected without a room: disconnect now and call Start by name 0.1 seconds later.
            // That reconnects to the us region and rejoins the lobby through OnConnectedToMaster.
            PhotonNetwork.Disconnect();        
            Invoke( "Start", 0.1f );
        }
        // The blackboard is shown only when no room was held at load time.
        MonoSingleton<UI_Blackboard>.Instance.ToggleBlackboard( !inMainRoom );
        // The base call comes last; it resumes the message queue paused by OnJoinedRoom when the
        // scene is not MainMenu.
        base.SceneLoaded( scene, loadMode );
    }

    public override void OnPhotonJoinRoomFailed( object[] codeAndMsg )
    {
        Log.Warning( string.Empty );
        // Restores crib input and the mirror option buttons so another match can be picked. The
        // base handler is not called.
        MonoSingleton<CribController>.Instance.IsInputActive = true;
        InteractObject.SetIObjsActive( typeof( BtnMirrorOptions ), true );
        if ( MonoSingleton<UI_Mirus>.Instance != null )
        {
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage( new string[] { "Couldn't join room!" } );
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive( FriendState.None );
        }
    }

    public void UpdatePrivateMatches()
    {
        m_friendListUpdated = false;
        if (GameControl.Platform.Type == PlatformTypes.Steam)
        {
            // Only Steam skips the refresh when the friend list is null or empty. Other platforms
            // continue, so Daydream still lists rooms without any friend list.
            if (GameControl.Platform.FriendNamesList == null || GameControl.Platform.FriendNamesList.Count == 0)
            {
                m_friendListUpdated = true;
                return;
            }
        }
        // Clears the old entries before the coroutine adds new ones through AddFriend.
        MonoSingleton<UI_Mirus>.Instance.ClearFriends();
        this.StartCoroutine("UpdatePrivates");
    }

    private System.Collections.IEnumerator UpdatePrivates()
    {
        yield return GameControl.Platform.IsFriendsUpdated;
        // Drops the current connection and rebuilds it on the us region. OnConnectedToMaster then
        // joins the lobby, which is the state polled below.
        PhotonNetwork.Disconnect();
        CloudRegionCode region = CloudRegionCode.us;
        ConnectToServer(region);
        // Compares the detailed state by its enum name once per frame until the client is in the
        // lobby; there is no timeout.
        while (PhotonNetwork.connectionStateDetailed.ToString() != "JoinedLobby")
        {
            yield return null;
        }
        bool done = false;
        // CheckRooms finishes in a single call and sets done itself.
        CheckRooms(ref done);
        while (!done)
        {
            yield return null;
        }
        m_friendListUpdated = true;
        // Disconnects only after the scan is done and the flag is set.
        PhotonNetwork.Disconnect();
    }

    private void CheckRooms(ref bool done)
    {
        done = false;
        // A Steam account with no friends ends with done = true and no rooms scanned.
        var friendNames = GameControl.Platform.FriendNamesList;
        if (GameControl.Platform.Type == PlatformTypes.Steam)
        {
            if (friendNames == null || friendNames.Count == 0)
            {
                done = true;
                return;
            }
        }
        // GetRoomList returns the rooms advertised in the lobby. Their customProperties carry only
        // the keys listed in SetCustomPropertiesForLobby, and that list includes R1, R2, R4 and
        // P1, which are read below.
        RoomInfo[] roomList = PhotonNetwork.GetRoomList();
        if (roomList != null && roomList.Length > 0)
        {
            // Steam and GearVR share the friend-matched scan, and Daydream lists every eligible
            // room. Any other platform type adds nothing but still reports done.
            switch (GameControl.Platform.Type)
            {
                case PlatformTypes.Steam:
                case PlatformTypes.GearVR:
                    IterateOculus(roomList, friendNames);
                    break;
                case PlatformTypes.Daydream:
                    IterateGoogle(roomList);
                    break;
            }
        }
        done = true;
    }

    private void IterateOculus(RoomInfo[] roomList, List<string> friendNames)
    {
        for (int i = 0; i < roomList.Length; i++)
        {
            RoomInfo room = roomList[i];
            if (room == null)
                continue;

            // Skips rooms with R1 = 1, the value CreateRandomRoom writes. CreateRoom writes 0, so
            // only named rooms remain.
            if (room.customProperties.ContainsKey("R1") && (int)room.customProperties["R1"] == 1)
                continue;

            // Skips rooms whose R2 is 2, a value OnJoinedRoom refuses to enter.
            if (room.customProperties.ContainsKey("R2") && (int)room.customProperties["R2"] == 2)
                continue;

            // R4 holds the creator's platform type, so rooms from other platforms are dropped;
            // rooms without R4 pass this check.
            if ( room.customProperties.ContainsKey( "R4" ) && (int)room.customProperties["R4"] != (int)GameControl.Platform.Type )
                continue;

            // A room matches when its name, or failing that its P1 value, is in the friend list.
            // The else branch adds each room at most once, under whichever name matched.
            if ( friendNames.Contains( room.name ) )
			{
				MonoSingleton<UI_Mirus>.Instance.AddFriend( room.name, m_connectedRegion, room );
                continue;
			}
			else if (room.customProperties.ContainsKey( "P1" ) && friendNames.Contains( (string)room.customProperties["P1"] ) )
			{
				MonoSingleton<UI_Mirus>.Instance.AddFriend( (string)room.customProperties["P1"], m_connectedRegion, room );
                continue;
			}
		}
	}

	private void IterateGoogle(RoomInfo[] roomList)
	{
		// Applies the same R1, R2 and R4 filters as IterateOculus, with no friend check.
		for( int i = 0; i < roomList.Length; i++ )
		{
			RoomInfo room = roomList[i];
            if (room == null)
                continue;

			if (room.customProperties.ContainsKey( "R1" ) && (int)room.customProperties["R1"] == 1 )
				continue;
			
			if (room.customProperties.ContainsKey( "R2" ) && (int)room.customProperties["R2"] == 2 )
				continue;

			if (room.customProperties.ContainsKey( "R4" ) && (int)room.customProperties["R4"] != (int)GameControl.Platform.Type)
				continue;
			
			// Each remaining room is listed under its room name; for a HostPvt room that is the
			// host's account id.
			MonoSingleton<UI_Mirus>.Instance.AddFriend( room.name, m_connectedRegion, room );
		}
	}
}
