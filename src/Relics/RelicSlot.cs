using UnityEngine;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.WandsInput;

/// <summary>
/// A <see cref="RelicSlot"/> holds a <see cref="RadialElement_Spell"/> within the workshop radial<para />
/// Keeps references to the <see cref="RelicHolder"/> for the UI<para />
/// Each <see cref="RelicHolder"/> is assigned to a <see cref="RelicSlot"/><para />
/// Radial Centers, selection, spell info, anything that sits above the <see cref="RadialElement_Spell"/><para />
/// </summary>
public class RelicSlot : InteractObject
{
    /// <summary>
    /// Button presses on a slot do nothing here.
    /// </summary>
    protected override void Interact(InputButtons inputBtn)
    {

    }
}
