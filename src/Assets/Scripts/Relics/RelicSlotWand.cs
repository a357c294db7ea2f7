/*
 * Holds one occupied flag for a wand slot, read through IsOccupied and set through SetOccupied.
 */
using UnityEngine;

namespace Assets.Scripts.Relics
{
    public class RelicSlotWand : MonoBehaviour
    {
        public bool m_occupied = false;

        public bool IsOccupied { get { return m_occupied; } }
        public void SetOccupied(bool value) { m_occupied = value; }
    }
}
