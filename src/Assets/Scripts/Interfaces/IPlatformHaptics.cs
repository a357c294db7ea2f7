/*
 * Platform controller vibration: set up with an owning MonoBehaviour, start haptics (optionally
 * replacing the current one), or cancel them.
 */
using Assets.Scripts.WandsInput.Haptics;
using UnityEngine;

namespace Assets.Scripts.Interfaces
{
    public interface IPlatformHaptics
    {
        void InitializeHaptics(MonoBehaviour owner);

        void StartHaptics(HapticsData hapticsData, bool overrideCurrent = true);

        void CancelHaptics();
    }
}
