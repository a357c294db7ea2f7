/*
 * What a reward grants: nothing, a spell or a loadout.
 */
namespace Assets.Scripts.Enums
{
    public enum RewardType
    {
        None = 0,
        Spell = 1,
        Loadout = 2
    }
}
