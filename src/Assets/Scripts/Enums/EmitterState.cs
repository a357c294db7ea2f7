/*
 * The states that IEffectEmitter.SetEmitterState can set: play, pause or stop.
 */
namespace Assets.Scripts.Enums
{
    public enum EmitterState
    {
        Play,
        Pause,
        Stop
    }
}
