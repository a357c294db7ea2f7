/*
 * The display states of a wand: the same as RelicStates, plus Selected (4).
 */
namespace Assets.Scripts.Enums
{
    public enum WandStates
    {
        Active = 0,
        InActive = 1,
        Highlighted = 2,
        Invisible = 3,
        Selected = 4
    }
}
