/*
 * Names the material variants a dummy can show, such as rim or highlight.
 */
namespace Assets.Scripts.Enums
{
    public enum DummyMaterialType
    {
        Default,
        Rim,
        Highlight,
        Player,
        Transparent
    }
}
