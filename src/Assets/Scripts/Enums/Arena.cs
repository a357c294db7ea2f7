/*
 * Numbers the arenas with fixed values: None is 0, and Training and Unknown follow the seven
 * arenas that Constants.BaseLevels lists.
 */
namespace Assets.Scripts.Enums
{
    public enum Arena
    {
        None = 0,
        AspisPrison = 1,
        TempleOfOphidian = 2,
        TheCelestialHalls = 3,
        OrtusStation = 4,
        DeadMastersVale = 5,
        TitanForest = 6,
        EasternRealms = 7,
        Training = 8,
        Unknown = 9
    }
}
