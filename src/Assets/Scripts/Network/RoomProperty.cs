/*
 * Holds the short string keys for Photon room custom properties and wraps reading and writing
 * them. Writes send a one-entry Hashtable and do nothing outside a room. Reads fall back to
 * GetOfflineValue when there is no room; inside a room, a missing key is first written with a
 * default and then read back. AddRoomProperty is built on the get and set methods.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Assets.Scripts.Network
{
	public class RoomProperty
	{
		/// <summary>
		/// These strings are the keys actually stored in the room's property table, so renaming one
		/// makes clients using the old string miss the value.
		/// </summary>
		public const string MATCH_RESTART = "R3";

		public const string PLAYER_NAMES = "P1";
		public const string PLAYER_RANKS = "P2";
		public const string PLAYER_LEVELS = "P3";
		public const string PLAYER_LOADOUTS = "P4";
		public const string PLAYER_OUTFITS = "P5";
		public const string PLAYER_MASKS = "P6";

		public const string MOVE_INDEX = "M0";
		public const string MOVE_START_TIME = "M1";

		public const string MATCH_END_TIME = "L1";
		public const string MATCH_TIME = "L2";
		public const string ROOM_TIME = "L3";
		public const string COUNTDOWN_TIME = "L4";

		public const string FIRST_BLOOD = "G0";
		public const string DAMAGE_DEALER = "G1";

		public const string ROOM_ELO = "C0";
		public const string ROOM_LEVEL = "C1";
		public const string POSITIONAL_TRACKING = "C2";
		public const string MATCH_TYPE = "C3";
		public const string ACTIVE_PLAYERS = "C4";
		public const string MATCH_STARTED = "C5";
		public const string GAME_OVER = "C6";
		public const string PLATFORM = "C7";
		public const string ARENA = "C8";

		static Dictionary<string, int> stringToEditId;

		public static void AddRoomProperty(string pp, int value)
		{
			// Only for keys that hold ints: a stored 3 plus a value of 2 writes 5, while unboxing
			// a float key such as MATCH_TIME to int throws.
			SetRoomProperty(pp, (int)GetRoomProperty(pp) + value);
		}

		public static void SetRoomProperty(string pp, object value)
		{
			if (PhotonNetwork.room == null)
			{
				return;
			}
			Hashtable h = new Hashtable();
			
			h.Add(pp, value);
			PhotonNetwork.room.SetCustomProperties(h);
		}

		public static object GetRoomProperty(string pp)
		{
			if (PhotonNetwork.room == null)
			{
				return GetOfflineValue(pp); //If we are offline, take standard values
			}
			if (PhotonNetwork.room.customProperties[pp] == null)
			{
				// The listed keys hold strings and get an empty string; other keys take the
				// offline default, which is null for any key GetOfflineValue does not list.
				switch (pp)
				{
					case RoomProperty.PLAYER_NAMES:
					case RoomProperty.PLAYER_RANKS:
					case RoomProperty.PLAYER_LOADOUTS:
					case RoomProperty.PLAYER_OUTFITS:
					case RoomProperty.PLAYER_LEVELS:
					case RoomProperty.ARENA:
						{
							SetRoomProperty(pp, string.Empty);
							break; //These are strings
						}
					default:
						{
							SetRoomProperty(pp, GetOfflineValue(pp));
							break;
						}
				}
			}
			// The return value is read from the room after the default write above, not taken from
			// the default itself.
			return PhotonNetwork.room.customProperties[pp];
		}

		private static object GetOfflineValue(string pp)
		{
			switch (pp)
			{
				case RoomProperty.ARENA:
					{
						return string.Empty;
					}
				case RoomProperty.ACTIVE_PLAYERS:
				case RoomProperty.MOVE_INDEX:
				case RoomProperty.MOVE_START_TIME:
				case RoomProperty.FIRST_BLOOD:
				case RoomProperty.MATCH_RESTART:
				case RoomProperty.DAMAGE_DEALER:
					{
						// Six keys default to -1, while PLATFORM defaults to 0 and MATCH_TYPE to
						// 2.
						return -1;
					}
				case RoomProperty.PLATFORM:
					{
						return 0;
					}
				case RoomProperty.GAME_OVER:
				case RoomProperty.MATCH_STARTED:
					{
						return false;
					}
				case RoomProperty.MATCH_TIME:
				case RoomProperty.ROOM_TIME:
				case RoomProperty.COUNTDOWN_TIME:
					{
						// The time keys default to floats, so callers must unbox them as float and
						// not as int.
						return -0.1F;
					}
				case RoomProperty.MATCH_END_TIME:
					{
						return 0F;
					}
				case RoomProperty.MATCH_TYPE:
					{
						return 2;
					}
			}
			// Keys not listed here give null; PLAYER_NAMES, for example, is null offline but an
			// empty string once defaulted inside a room.
			return null;
		}
	}
}
