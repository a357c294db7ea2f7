/*
 * Serializable pair of a transform and an on/off flag.
 */
using UnityEngine;

[System.Serializable]
public class DetailObjects
{
    [SerializeField]
    public Transform m_detailTf;
    [SerializeField]
    public bool m_active;
}
