/*
 * Wraps Photon per-player custom properties behind short string keys. Setters send a one-entry
 * Hashtable, and getters first store a per-key default for a missing key and then read it back.
 * AddPlayerProperty builds on both, reading the current value as an int and writing the sum.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PlayerProperty
{
    // Strings
    public const string UNLOCKED_SPELLS = "UN";
    public const string ELO = "EL";
    public const string RANK = "RK";
    public const string PLATFORM = "PF";
    public const string ID = "ID";
    public const string WIELDER = "WI";
    public const string CHARACTER = "CH";
    public const string TILE = "TI";
    public const string SCORE = "SC";
    public const string INVINCIBLE = "G0";
    public const string DAMAGE_MP = "G1";
    public const string ARMOR_ACTIVE = "G2";
    public const string TELEPORT_ACTIVE = "G3";
    public const string PICKUPS_USED = "G4";
    public const string MANA_USED = "G5";
    public const string LOADOUT = "LO";

    // [ RuntimeFields ]
    static Dictionary<string, int> sm_playerPropDefaults = new Dictionary<string, int> {
        { ID, -1 },
        { CHARACTER, -1 },
        { SCORE, 0 },
    };

    public static void AddPlayerProperty(string pp, int value, PhotonPlayer player)
    {
        // The value read is unboxed as int, so the stored value must be an int; a missing SCORE,
        // for example, is first defaulted to 0, so adding 3 writes 3.
        SetPlayerProperty(pp, (int)GetPlayerProperty(pp, player) + value, player);
    }

    public static void SetPlayerProperty(string pp, object value)
    {
        SetPlayerProperty(pp, value, PhotonNetwork.player);
    }

    public static void SetPlayerProperty(string pp, object value, PhotonPlayer player)
    {
        // A null player is ignored here, whereas GetPlayerProperty substitutes the local player.
        if (player == null) return;

        Hashtable ht = new Hashtable();
        ht.Add(pp, value);
        // The null expected values make the update unconditional, and false turns off web
        // forwarding.
        player.SetCustomProperties(ht, null, false);
    }

    public static object GetPlayerProperty(string pp)
    {
        return GetPlayerProperty(pp, PhotonNetwork.player);
    }

    public static object GetPlayerProperty(string pp, PhotonPlayer player)
    {
        if (player == null) player = PhotonNetwork.player;
        if (player.customProperties[pp] == null)
        {
            SetStandardValue(pp, player);
        }

        return player.customProperties[pp];
    }

    /// <summary>
    /// Any key not listed, including SCORE, RANK and CHARACTER, falls to the default branch and
    /// gets 0.
    /// </summary>
    static void SetStandardValue(string pp, PhotonPlayer player)
    {
        switch (pp)
        {
            case DAMAGE_MP:
				SetPlayerProperty(pp, 1, player);
				break;

            case INVINCIBLE:
            case ARMOR_ACTIVE:		
            case WIELDER:
                SetPlayerProperty(pp, false, player);
                break;

            case TELEPORT_ACTIVE:
                SetPlayerProperty(pp, true, player);
                break;

			case ELO:
				SetPlayerProperty(pp, 1500, player);
				break;

			case ID:
			case LOADOUT:
				SetPlayerProperty(pp, string.Empty, player);
				break;
			
			default:
				SetPlayerProperty(pp, 0, player);
				break;
        }
    }
}
