/*
 * The fields of saved player data, from client version to virtual currency.
 */
namespace Assets.Scripts.SaveLoad
{
    public enum PlayFabSaveField
    {
        ClientVersion,
        IsMigrated,
        LevelData,
        Loadouts,
        LootCaches,
        MatchData,
        UnlockedData,
        VirtualCurrency
    }
}
