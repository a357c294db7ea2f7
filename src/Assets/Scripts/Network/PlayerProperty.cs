using System.Collections.Generic;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Network
{
	/// <summary>
	/// A list of all player properties used over the network.
	/// Also a helper class for setting and getting player properties. Use this when requesting.
	/// 
	/// BE CAREFUL WHEN ADDING NEW PLAYER PROPERTIES!
	/// BE CAREFUL WHEN RENAMING PLAYER PROPERTIES! - Will cause network errors.
	/// </summary>
	public class PlayerProperty
	{
		//Properties changeable by the PLAYER local
		public const string PRIMARY_HAND = "P0";
		public const string ROOMSCALE_ENABLED = "P1";
		public const string LOADOUT = "P2";
		public const string UNLOCKED_SPELLS = "UN";
		public const string ELO = "EL";
		public const string RANK = "RK";
		public const string PLAYER_LEVEL = "PL";
		public const string PLATFORM = "PF";
		public const string ID = "ID";

		//Properties that depend on being in a match. But are only set by the player in question
		public const string WIELDER = "WI";
		public const string TILE = "TI";
		public const string SCORE = "SC";
		public const string PICKUPS_USED = "PU";
		public const string MANA_USED = "MA";
		public const string DAMAGE_DEALT = "DD";
		public const string END_HP = "HP";

		//Cosmetics things
		public const string CHARACTER = "C0";
		public const string OUTFIT = "C1";
		public const string MASK = "C2";
		public const string MASK_SKIN = "C3";
		public const string WAND = "C4";

		//Modifiers
		public const string INVINCIBLE = "G0";
		public const string DAMAGE_MP = "G1";
		public const string ARMOR_ACTIVE = "G2";
		public const string CURSE_ACTIVE = "G3";

		static Dictionary<string, int> stringToEditId;

		public static void AddPlayerProperty(string pp, int value, PhotonPlayer player)
		{
			// Only works for int values: a missing key first gets its default, e.g. SCORE becomes
			// 0 and adding 5 sends 5; a bool default such as WIELDER fails to unbox as int.
			SetPlayerProperty(pp, (int)GetPlayerProperty(pp, player) + value, player);
		}

		public static void SetPlayerProperty(string pp, object value)
		{
			SetPlayerProperty(pp, value, PhotonNetwork.player);
		}

		public static void SetPlayerProperty(string pp, object value, PhotonPlayer player)
		{
			// A null player is a silent no-op here, while GetPlayerProperty falls back to the
			// local player instead.
			if (player == null)
			{
				return;
			}

			// Only the one key is sent, so the player's other properties are left as they are.
			ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();

			h[pp] = value;
			player.SetCustomProperties(h);
		}

		public static object GetPlayerProperty(string pp)
		{
			return GetPlayerProperty(pp, PhotonNetwork.player);
		}

		public static object GetPlayerProperty(string pp, PhotonPlayer player)
		{
			if (player == null)
			{
				player = PhotonNetwork.player;
			}
			// A missing key is filled with its default before it is read.
			if (player.customProperties[pp] == null)
			{
				SetStandardValue(pp, player);
			}
			return player.customProperties[pp];
		}

		/// <summary>
		/// Any key without its own case defaults to int 0, so a new non-int property needs a case
		/// here; no two keys in this switch may share a string value.
		/// </summary>
		private static void SetStandardValue(string pp, PhotonPlayer player)
		{
			switch (pp)
			{
				case PlayerProperty.DAMAGE_MP:
					{
						SetPlayerProperty(pp, 1, player);
						break;
					}
				case PlayerProperty.INVINCIBLE:
				case PlayerProperty.ARMOR_ACTIVE:
				case PlayerProperty.CURSE_ACTIVE:
				case PlayerProperty.WIELDER:
				case PlayerProperty.ROOMSCALE_ENABLED:
					{
						SetPlayerProperty(pp, false, player);
						break;
					}
				case PlayerProperty.ID:
				case PlayerProperty.LOADOUT:
					{
						SetPlayerProperty(pp, string.Empty, player);
						break;
					}
				case PlayerProperty.PRIMARY_HAND:
					{
						SetPlayerProperty(pp, AimInput.RHand, player);
						break;
					}
				default:
					{
						SetPlayerProperty(pp, 0, player);
						break;
					}
			}
		}
	}
}
