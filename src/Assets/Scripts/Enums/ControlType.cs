/*
 * Numbers the supported controller setups by headset and controller kind.
 */
namespace Assets.Scripts.Enums
{
    public enum ControlType
    {
        GearVr = 0,
        GearVrRemote = 1,
        RiftTouch = 2,
        Xbox = 3,
        ViveStick = 4,
        ViveTouch = 5,
        Daydream = 6,
        Pico = 7
    }
}
