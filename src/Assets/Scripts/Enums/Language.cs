/*
 * Numbers the languages; Hindi is last and sits outside Constants.BaseLanguages.
 */
namespace Assets.Scripts.Enums
{
    public enum Language
    {
        English = 0,
        Chinese = 1,
        Japanese = 2,
        Korean = 3,
        Hindi = 4
    }
}
