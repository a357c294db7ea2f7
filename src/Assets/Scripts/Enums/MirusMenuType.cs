/*
 * Names the Mirus menu screens, from duel and level choice to the wardrobe's character, outfit,
 * mask and wand pages.
 */
namespace Assets.Scripts.Enums
{
    public enum MirusMenuType
    {
        Start,
        StartDuel,
        DuelFriend,
        HostFriend,
        OfflinePlay,
        Exploration,
        ExplorationSelectLevel,
        LevelSelect,
        MatchSelect,
        Wardrobe,
        Character,
        CharacterOutfit,
        CharacterMask,
        CharacterWand,
        Box,
        List,
        Close
    }
}
