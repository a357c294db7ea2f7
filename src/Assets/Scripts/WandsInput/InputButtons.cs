/*
 * The input buttons code can ask about, from ActionMain to LeftTrigger.
 */
namespace Assets.Scripts.WandsInput
{
    public enum InputButtons
    {
        ActionMain,
        ActionSecond,
        SecTrigBtn,
        HAND_TRIGGER,
        Shift,
        LeftTrigger
    }
}
