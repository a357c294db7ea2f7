/*
 * Asset describing one vibration request for an IPlatformHaptics controller: its type, which
 * controller, the force, a duration in seconds, and start and end levels from 0 to 255 for ramped
 * vibration.
 */
using Assets.Scripts.Enums;
using UnityEngine;

namespace Assets.Scripts.WandsInput.Haptics
{
    [CreateAssetMenu(fileName = "EmptyHapticsData", menuName = "Haptics/Create data object", order = 1)]
    public class HapticsData : ScriptableObject
    {
        public VibrationType Type;

        public VibrateController Controller; 
    
        public VibrationForce Force;

        public float Time;

        [Range(0, 255)]
        public int StartLevel;

        [Range(0, 255)]
        public int EndLevel;

        public override string ToString()
        {
            return Type + ", " + Controller + ", " + Force + ", " + Time + ", " + StartLevel + ", " + EndLevel;
        }
    }
}
