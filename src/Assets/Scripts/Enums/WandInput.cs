/*
 * The wand control schemes; PicoPlatform picks swipe or point input by this value.
 */
namespace Assets.Scripts.Enums
{
    public enum WandInput
    {
        Wand = 0,
        Point = 1,
        Stick = 2,
        Swipe = 3
    }
}
