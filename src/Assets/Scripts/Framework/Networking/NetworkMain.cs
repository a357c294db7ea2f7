/*
 * Holds the base Photon connection and matchmaking logic for subclasses such as NetworkCrib and
 * NetworkMenu. It connects with a version string that carries the build type, joins a random room
 * filtered on lobby-visible room properties, and creates a room with a random level when no room
 * matches. GetRoomOptions writes the custom property keys that the join filters and room-list
 * scans read. The message queue is paused in Awake and after joining a room, and resumed on
 * connecting and when a scene other than MainMenu loads. Connection failures store a message in
 * DisconnectCause and call the virtual Start to try again.
 */
using Photon;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Analytics;
using Galvivio.Framework.Logging;

public class NetworkMain : PunBehaviour
{
    /// <summary>
    /// Selects the suffix ConnectToServer adds to the version string: Debug and Internal both add
    /// "i", Showcase adds "p", and Release adds nothing.
    /// </summary>
    public enum ConnectionTypes
    {
        Debug,
        Internal,
        Showcase,
        Release
    };

    /// <summary>
    /// VersionClean also parses this value for VerifyNetworkVersion. "1.1.02" becomes Version
    /// 1.1.2, because each component is read as an integer.
    /// </summary>
    public const string VERSION_NUMBER = "1.1.02";

    public delegate void NetworkEvent(PhotonPlayer player);
    /// <summary>
    /// Raised from the Photon player connect and disconnect callbacks; the null checks cover the
    /// case of no subscribers.
    /// </summary>
    public static event NetworkEvent onPlayerConnected;
    public static event NetworkEvent onPlayerDisconnected;
    private static readonly Galvivio.Framework.Logging.Logger Log = L.O.G( typeof( NetworkMain ) );

    public bool m_spectatorBuild = false;
    private bool m_disableCrossPlatform = false;

    /// <summary>
    /// Nothing in the class reassigns it, so builds connect as Release with no version suffix.
    /// </summary>
    private static ConnectionTypes sm_connectionType = ConnectionTypes.Release;

    private System.Version VersionClean
    {
        get { return new System.Version( VERSION_NUMBER.Replace( "v", string.Empty ) ); }
    }
    public string NETWORK_VERSION_MSG { get; private set; }
    public static string DisconnectCause { get; set; }
    public static bool IsCorrectNetworkVersion { get; private set; }
    public static bool IsTestBuild 
    {
        get { return sm_connectionType == ConnectionTypes.Debug; }
    }

    public static bool IsShowcaseBuild
    {
        get { return sm_connectionType == ConnectionTypes.Showcase; }
    }

    [HideInInspector]
    public CloudRegionCode m_connectedRegion;
    private static NetworkMain sm_instance;
    public static NetworkMain Instance
    {
        get
        {
            // Looked up on first use and cached. FindObjectOfType also returns subclass instances
            // such as NetworkCrib, and a destroyed object compares equal to null, so the lookup
            // runs again.
            if( sm_instance == null ) sm_instance = FindObjectOfType<NetworkMain>();
            return sm_instance;
        }
    }

    public static ConnectionTypes ConnectionType
    {
        get { return sm_connectionType; }
    }

    virtual protected void OnEnable()
    {
        // Subclasses override SceneLoaded, so this subscription sends scene loads to the
        // most-derived handler.
        SceneManager.sceneLoaded += SceneLoaded;
    }

    virtual protected void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    void Awake()
    {
        // Messages stay paused from startup until ConnectToServer or SceneLoaded resumes them.
        PhotonNetwork.isMessageQueueRunning = false;
    }

    virtual protected void Start()
    {
        // Connects only outside the workshop, when not already connected, and when the game was
        // not started from the crib. NetworkSpectator uses the us region; other types use the best
        // region from settings.
        if( !GameControl.InWorkshop
            && !PhotonNetwork.connectedAndReady
            && !GameControl.Instance.StartedFromCrib )
        {
            ConnectToServer( this is NetworkSpectator ? CloudRegionCode.us : CloudRegionCode.none );
        }
    }

    virtual public void ConnectToServer( CloudRegionCode region )
    {
        PhotonNetwork.isMessageQueueRunning = true;

        Log.Debug( "Connection type: {0} | Game version: {1}", sm_connectionType, VERSION_NUMBER );
        string VERSION_CONNECTION = VERSION_NUMBER;
        // The suffix keeps build types on separate version strings: Internal connects as "1.1.02i"
        // and Release as "1.1.02". Photon matches only clients with the same version string.
        switch( sm_connectionType )
        {
            case ConnectionTypes.Debug:
            case ConnectionTypes.Internal:
                VERSION_CONNECTION += "i";
                break;
            case ConnectionTypes.Showcase:
                VERSION_CONNECTION += "p";
                break;
            case ConnectionTypes.Release:
                break;
        }
        switch( region )
        {
            // CloudRegionCode.none means no fixed region: the client connects from the project
            // settings and records the preferred best region. Any other code is connected to
            // directly and stored as it is. m_connectedRegion is later passed with each friend
            // entry.
            case CloudRegionCode.none:
                PhotonNetwork.ConnectUsingSettings( VERSION_CONNECTION );
                m_connectedRegion = PhotonHandler.BestRegionCodeInPreferences;
                break;
            default:
                PhotonNetwork.ConnectToRegion( region, VERSION_CONNECTION );
                m_connectedRegion = region;
                break;
        }
    }

    protected void SetPlayerInfo( string name )
    {

        // Set user name for the network and analytics
        PhotonNetwork.player.name = name;
        
        // The same name goes to analytics, and PF publishes the platform type as an int player
        // property.
        WandsAnalytics.SetUserData( name, 0, Gender.Unknown );
        PlayerProperty.SetPlayerProperty( "PF", (int)GameControl.Platform.Type );
    }

    virtual public void SceneLoaded( Scene scene, LoadSceneMode loadMode )
    {
        Log.Debug( scene.name );
        // Resumes the queue paused by OnJoinedRoom once a scene other than MainMenu has loaded,
        // but only while connected.
        if ( !scene.name.Equals( "MainMenu" ) && PhotonNetwork.connected )
            PhotonNetwork.isMessageQueueRunning = true;
    }

    void OnApplicationQuit()
    {
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public void VerifyNetworkVersion( string version )
    {
        System.Version latestVersion = null;
        // Starts as a correct version with no message, so a null, empty or unparseable input
        // leaves IsCorrectNetworkVersion true.
        NETWORK_VERSION_MSG = String.Empty;
        IsCorrectNetworkVersion = true;
        if ( !string.IsNullOrEmpty( version ) && VersionIsCorrectFormat( version, out latestVersion ) )
        {
            // For example, "v1.1.2" parses to 1.1.2 and matches. "1.2.0" does not match, so the
            // message quotes both versions.
            IsCorrectNetworkVersion = VersionClean.Equals(latestVersion);
            NETWORK_VERSION_MSG = IsCorrectNetworkVersion ? string.Empty : string.Format( "You play version {0}, the latest version is {1}. You may have trouble finding opponents", VERSION_NUMBER, latestVersion.ToString() );
        }
    }

    private bool VersionIsCorrectFormat(string message, out System.Version version)
    {
        version = null;
        // Removes "v" and spaces, then turns every remaining letter or listed punctuation mark
        // into "0"; for example, "1.2b" becomes "1.20".
        message = message.Replace("v", string.Empty).Replace(" ", string.Empty);
        message = Regex.Replace(message, @"[A-Za-z !,;:]", "0");
        var periods = message.Split('.');
        // Accepts two to four dot-separated parts, the range System.Version takes. Any other count
        // returns false with version null.
        if (periods.Length >= 2 && periods.Length < 5)
        {
            version = new System.Version(message);
        }
        return version != null;
    }

    public override void OnConnectedToPhoton()
    {
        Log.Debug( String.Empty );
    }

    public override void OnConnectedToMaster()
    {
        Log.Debug( String.Empty );
        // In the basement no room is joined. Otherwise, unless the game was started from the crib,
        // a random room is joined for the level named by the active scene; Enum.Parse throws if
        // that name is not a Levels member.
        if ( GameControl.InBasement )
        {
            return;
        }
        if ( !GameControl.Instance.StartedFromCrib )
        {
            JoinRandomRoom( GameControl.InBasement ? Levels.None : ( Levels )Enum.Parse( typeof( Levels ), SceneManagerHelper.ActiveSceneName ) );
        }
    }

    public override void OnJoinedLobby()
    {
        Log.Debug( String.Empty );
    }

    public override void OnCreatedRoom()
    {
        Log.Debug( "Room name: " + PhotonNetwork.room.name );
    }

    public override void OnJoinedRoom()
    {
        Log.Debug( "Room name: " + PhotonNetwork.room.name );

        // Pauses incoming messages until SceneLoaded resumes them after the next load of a scene
        // other than MainMenu.
        PhotonNetwork.isMessageQueueRunning = false;
        PhotonNetwork.LeaveLobby();
    }

    public override void OnPhotonPlayerConnected( PhotonPlayer newPlayer )
    {
        Log.Debug( String.Empty );
        if (onPlayerConnected != null)
        {
            onPlayerConnected(newPlayer);
        }
    }

    public override void OnConnectionFail( DisconnectCause cause )
    {
        DisconnectCause = String.Format( "Connection failed due to '{0}'!", cause.ToString() );
        Log.Error( "Connection fail cause {0}", cause.ToString() );
        // Start is virtual, so the subclass override runs and decides how to reconnect; the same
        // holds in OnFailedToConnectToPhoton.
        Start();
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        DisconnectCause = String.Format("Server issue: '{0}'!", cause.ToString());
        Log.Error( "Connection fail cause {0}", cause.ToString() );
        Start();
    }

    public override void OnDisconnectedFromPhoton()
    {
        Log.Debug( String.Empty );
    }

    public override void OnPhotonPlayerDisconnected( PhotonPlayer otherPlayer )
    {
        Log.Debug( String.Empty );
        if (onPlayerDisconnected != null)
        {
            onPlayerDisconnected(otherPlayer);
        }
    }

    public override void OnPhotonRandomJoinFailed( object[] codeAndMsg )
    {
        Log.Warning( "Proceeding with creating a random room." );
        // No open room matched the filters, so a new one is created with a random level and R1 =
        // 1.
        CreateRandomRoom();
    }

    public override void OnPhotonJoinRoomFailed( object[] codeAndMsg )
    {
        Log.Warning( String.Empty );
    }

    public override void OnPhotonCreateRoomFailed( object[] codeAndMsg )
    {
        Log.Error( "Unable to create room!" );
    }

    public override void OnLeftRoom()
    {
        Log.Debug( string.Empty );
    }

    private RoomOptions GetRoomOptions( Levels level, bool local )
    {
        RoomOptions roomOptions = new RoomOptions();

        // MaxPlayers 0 means no player limit in Photon. JoinRandomRoom passes 0 as the expected
        // maximum, which applies no size filter.
        roomOptions.MaxPlayers = 0;
        roomOptions.IsOpen = true;
        roomOptions.IsVisible = true;
        roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();

        // local is true only when called from CreateRoom, which gives R1 = 0. CreateRandomRoom
        // passes false, which gives R1 = 1: the value random joins require and room-list scans
        // skip.
        roomOptions.CustomRoomProperties["R1"] = local ? 0 : 1;
        roomOptions.CustomRoomProperties["R4"] = (int)GameControl.Platform.Type;
        // Every room starts at R2 = 1, which random joins require. Scans skip rooms at 2, and
        // NetworkCrib refuses to enter at 2 or more.
        roomOptions.CustomRoomProperties["R2"] = 1;
        roomOptions.CustomRoomProperties["L6"] = 0;
        roomOptions.CustomRoomProperties["R0"] = level.ToString();
        roomOptions.CustomRoomProperties["L0"] = -1;
        roomOptions.CustomRoomProperties["L1"] = 0.0f;

        roomOptions.CustomRoomProperties["P1"] = String.Empty;
        roomOptions.CustomRoomProperties["P2"] = String.Empty;
        roomOptions.CustomRoomProperties["P3"] = String.Empty;
        roomOptions.CustomRoomProperties["P4"] = String.Empty;

        return roomOptions;
    }

    /*  Since we don't advertise the above properties in the lobby to save bandwidth, add those properties that need filtering here    */
    private void SetCustomPropertiesForLobby( ref RoomOptions roomOptions ) 
    {
        // Any key used as a random-join filter or read from GetRoomList must appear here, because
        // Photon sends only these keys to the lobby. L0 and L1 are left out.
        roomOptions.CustomRoomPropertiesForLobby = new string[] 
        { 
            "R1", 
            "R4", 
            "R2", 
            "L6",
            "R0",
            "P1",
            "P2",
            "P3",
            "P4"
        };
    }

    virtual public bool JoinRandomRoom()
    {
        Log.Debug( string.Empty );
        // WI is set to the opposite of m_spectatorBuild before every join or create.
        PlayerProperty.SetPlayerProperty( "WI", !m_spectatorBuild );
        ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
        expectedCustomRoomProperties.Add( "R1", 1 );        // Only match online games
        expectedCustomRoomProperties.Add( "R2", 1 );        // Only match games that haven't started yet
        expectedCustomRoomProperties.Add( "L6", 0 );        // Filter out level issues
        if ( m_disableCrossPlatform )
        {
            expectedCustomRoomProperties.Add( "R4", (int)GameControl.Platform.Type );        // Only match based on platform
        }
        // A room must match every key given exactly, and the 0 leaves player count unfiltered.
        // Failure arrives in OnPhotonRandomJoinFailed.
        return PhotonNetwork.JoinRandomRoom( expectedCustomRoomProperties, 0 );
    }

    virtual public bool JoinRandomRoom( Levels level )
    {
        Log.Debug( "Level: {0}", level );
        PlayerProperty.SetPlayerProperty( "WI", !m_spectatorBuild );
        ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
        expectedCustomRoomProperties.Add( "R1", 1 );        // Only match online games
        expectedCustomRoomProperties.Add( "R2", 1 );        // Only match games that haven't started yet
        expectedCustomRoomProperties.Add( "L6", 0 );        // Filter out level issues

        /*  Expected Room properties  */
        if ( m_disableCrossPlatform )
        {
            expectedCustomRoomProperties.Add( "R4", (int)GameControl.Platform.Type ); // Only match based on platform
        }
        // Only the three named levels add an R0 filter. Any other value, such as Levels.None,
        // matches rooms of every level.
        switch ( level )
        {
            case Levels.AspisPrison:
            case Levels.TempleOfOphidian:
            case Levels.TheCelestialHalls:
                expectedCustomRoomProperties.Add( "R0", level.ToString() );
                break;
        }
        return PhotonNetwork.JoinRandomRoom( expectedCustomRoomProperties, 0 );
    }

    protected void CreateRandomRoom()
    {
        PlayerProperty.SetPlayerProperty( "WI", !m_spectatorBuild );
        RoomOptions roomOptions = GetRoomOptions( this.GetRandomLevel(), false );
        SetCustomPropertiesForLobby( ref roomOptions );
        Log.Debug( "Level: {0}", roomOptions.CustomRoomProperties["R0"] );
        // A null name lets the Photon server assign a unique room name.
        PhotonNetwork.CreateRoom( null, roomOptions, TypedLobby.Default );
    }

    public bool CreateRoom( string roomName, Levels level )
    {
        PlayerProperty.SetPlayerProperty( "WI", !m_spectatorBuild );
        RoomOptions roomOptions = GetRoomOptions( level, true );
        SetCustomPropertiesForLobby( ref roomOptions );
        // Named rooms are marked R1 = 0, which is what lets NetworkCrib's scans and GetRoomInfo
        // list them.
        return PhotonNetwork.CreateRoom( roomName, roomOptions, TypedLobby.Default );
    }



    public bool JoinRoom( string roomName )
    {
        Log.Debug( "Room name: {0}.", roomName );
        PlayerProperty.SetPlayerProperty( "WI", !m_spectatorBuild );
        return PhotonNetwork.JoinRoom( roomName );
    }

    public RoomInfo GetRoomInfo( string roomName )
    {
        RoomInfo[] roomList = PhotonNetwork.GetRoomList();
        // Returns the first lobby room with the given name that has neither R1 = 1 nor R2 = 2, or
        // null when none matches, including on an empty list.
        foreach ( RoomInfo room in roomList )
        {
            if ( room.customProperties.ContainsKey( "R1" ) && (int)room.customProperties["R1"] == 1 )
                continue;

            if ( room.customProperties.ContainsKey( "R2" ) && (int)room.customProperties["R2"] == 2 )
                continue;

            if ( room.name == roomName )
                return room;
        }
        return null;
    }

    public Levels GetRandomLevel( Levels exludeLevel = Levels.None )
    {
        // Random.Range with ints excludes the upper bound, so choice runs from 0 to 8. With an
        // excluded level, the other two get 5 and 4 chances in 9; for example, excluding
        // AspisPrison gives TempleOfOphidian for 0 to 4. With no exclusion, each level gets three
        // values: 0 to 2, 3 to 5 and 6 to 8.
        int choice = UnityEngine.Random.Range( 0, 9 );

        switch ( exludeLevel )
        {
            case Levels.AspisPrison:
                return choice < 5 ? Levels.TempleOfOphidian : Levels.TheCelestialHalls;
            case Levels.TempleOfOphidian:
                return choice < 5 ? Levels.TheCelestialHalls : Levels.AspisPrison;
            case Levels.TheCelestialHalls:
                return choice < 5 ? Levels.AspisPrison : Levels.TempleOfOphidian;
            default:
                return choice < 3 ? Levels.AspisPrison : (choice < 6 ? Levels.TempleOfOphidian : Levels.TheCelestialHalls);
        }
    }
}
