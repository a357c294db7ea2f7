/*
 * Numbers the option buttons, from sound effects and controls to grip, control scheme and
 * language.
 */
namespace Assets.Scripts.Enums
{
    public enum BtnOptionsTypes
    {
        Sfx = 0,
        Controls = 1,
        Loadout = 2,
        Voip = 3,
        Aim = 4,
        Hand = 5,
        Grip = 6,
        PositionalTrackingOpponent = 7,
        ControlScheme = 8,
        Language = 9
    }
}
