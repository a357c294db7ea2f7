/*
 * Both of its Interact overrides are empty, so interacting with it does nothing.
 */
using Assets.Scripts.InteractObjects;
using Assets.Scripts.WandsInput;

public class MirrorObject : InteractObject
{
    private Mirror m_mirror;

    protected override void Interact() { }

    protected override void Interact(InputButtons inputBtn) { }
}
