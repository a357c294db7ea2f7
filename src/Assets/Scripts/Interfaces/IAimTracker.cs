/*
 * Lets an object try to move its aim pivot using the given aim and wand inputs.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IAimTracker
    {
        void TryUpdateAimPivot(AimInput aimInput, WandInput wandInput);
    }
}
