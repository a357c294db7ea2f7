/*
 * Numbers the characters; Constants keys its outfit lists by these values.
 */
namespace Assets.Scripts.Enums
{
    public enum CharacterType
    {
        Weyman = 0,
        Blau = 1,
        Inquisitor = 2,
        Fennec = 3,
        Knot = 4,
        Takeo = 5
    }
}
