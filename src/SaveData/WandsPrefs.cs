/// <summary>
/// Holds the short string keys under which player preferences and profile choices are stored, such
/// as music, voice chat, primary hand, wand grip, control scheme, character, outfit, mask and wand
/// indices, and ELO.
/// </summary>
public sealed class WandsPrefs
{
    public const string MUSIC_OPTIONAL = "MO";
    public const string VOIP_ENABLED = "V0";
    public const string VOIP_ENABLED_OPP = "V1";
    public const string PRIMARY_HAND = "P1";
    public const string WAND_GRIP = "WG";
    public const string POSITIONAL_TRACKING_OPPONENT = "PTO";
    public const string CONTROL_SCHEME = "CS";
    public const string CHARACTER_INDEX = "CI";
    public const string OUTFIT_INDEX = "OI";
    public const string MASK_MESH_INDEX = "MEI";
    public const string MASK_INDEX = "MI";
    public const string WAND_INDEX = "WI";
    public const string ELO = "EL";
}
