/*
 * Wraps Photon room custom properties behind short string keys. Setters do nothing outside a room.
 * Getters return fixed offline values when there is no room; in a room they write a default for a
 * missing key (an empty string for the player list keys, -1 otherwise) before reading it back.
 * AddRoomProperty combines the two as an int read-modify-write.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomProperty
{
    // Strings
    public const string LEVEL = "R0";
    public const string RANKED_MATCH = "R1";
    public const string ACTIVE_PLAYERS = "R2";
    public const string MATCH_RESTART = "R3";
    public const string PLATFORM = "R4";
    public const string PLAYER_NAMES = "P1";
    public const string PLAYER_LEVELS = "P2";
    public const string PLAYER_LOADOUTS = "P3";
    public const string PLAYER_CHARACTERS = "P4";
    public const string MOVE_INDEX = "L0";
    public const string MOVE_START_TIME = "L1";
    public const string MATCH_STARTED = "L2";
    public const string MATCH_TIME = "L3";
    public const string ROOM_TIME = "L4";
    public const string COUNTDOWN_TIME = "L5";
    public const string GAME_OVER = "L6";
    public const string FIRST_BLOOD = "G0";

    // [ RuntimeFields ]
    static Dictionary<string, int> sm_roomPropDefaults = new Dictionary<string, int> {
        { LEVEL, -1 },
        { RANKED_MATCH, -1 },
        { ACTIVE_PLAYERS, -1 },
        { MATCH_RESTART, -1 },
        { MOVE_INDEX, -1 },
        { MOVE_START_TIME, -1 },
        { FIRST_BLOOD, -1 },
        { MATCH_STARTED, 0 },
        { GAME_OVER, 0 },
    };

    static Dictionary<string, int> sm_roomPropMinimum = new Dictionary<string, int>
        {
			{ RANKED_MATCH, -1 },
			{ ACTIVE_PLAYERS, 0 },
			{ MATCH_RESTART, -1 },
			{ MOVE_INDEX, -1 },
			{ MOVE_START_TIME, -1 },
			{ FIRST_BLOOD, -1 },
			{ MATCH_STARTED, -1 },
			{ GAME_OVER, 0 },
		};

    public static void AddRoomProperty(string pp, int value)
    {
        // Outside a room SetRoomProperty does nothing, so the sum computed from the offline value
        // is discarded.
        SetRoomProperty(pp, (int)GetRoomProperty(pp) + value);
    }

    public static void SetRoomProperty(string pp, object value)
    {
        if (PhotonNetwork.room == null) return;
        Hashtable ht = new Hashtable();
        ht.Add(pp, value);
        PhotonNetwork.room.SetCustomProperties(ht,null,false);
    }

    public static object GetRoomProperty(string pp)
    {
        if (PhotonNetwork.room == null) return GetOfflineValue(pp);

        if (PhotonNetwork.room.customProperties[pp] == null)
        {
             // Unlike GetOfflineValue, a room defaults every key outside the player lists to -1,
             // including MATCH_STARTED and GAME_OVER (0 offline) and the time keys (-0.1f
             // offline).
             switch (pp)
             {
                case PLAYER_NAMES:
				case PLAYER_LEVELS:
				case PLAYER_LOADOUTS:
				case PLAYER_CHARACTERS:
					SetRoomProperty(pp, string.Empty);
                    break;

                default:
					SetRoomProperty(pp, -1);
					break;
             }
        }

        return PhotonNetwork.room.customProperties[pp];
    }

    /// <summary>
    /// These are the values used with no room: LEVEL is an empty string, the time keys are floats,
    /// and keys not listed, such as PLAYER_NAMES, fall through to null.
    /// </summary>
    static object GetOfflineValue(string pp)
    {
        switch(pp)
        {
            case LEVEL:
                return string.Empty;
            case RANKED_MATCH:
            case ACTIVE_PLAYERS:
            case MATCH_RESTART:
            case MOVE_INDEX:
            case MOVE_START_TIME:
            case FIRST_BLOOD:
                return -1;

            case MATCH_STARTED:
            case GAME_OVER:
            case PLATFORM:
                return 0;

            case MATCH_TIME:
            case ROOM_TIME:
                case COUNTDOWN_TIME:
                return -0.1f;
          
        }

        return null;
    }
}
