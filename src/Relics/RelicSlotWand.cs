using UnityEngine;

public class RelicSlotWand : MonoBehaviour
{
#region CLASS_FIELDS

    /// <summary>
    /// True if this relic slot is occupied
    /// </summary>
    public bool IsOccupied
    {
        get { return m_occupied; }
    }

    /// <summary>
    /// True / False Occupied State
    /// </summary>
    public bool m_occupied;

#endregion

    /// <summary>
    /// m_occupied is public too, so it can also change without this method.
    /// </summary>
    public void SetOccupied(bool value)
    {
        m_occupied = value;
    }
}
