/*
 * Inspector settings copied by Emitter.SetValues, plus the emitter whose active state Wave checks.
 */
using UnityEngine;

public class EmitterTemplate : MonoBehaviour
{
    [Header("Wave")]
    public int m_numberOfWaves;
    public float m_timeBeforeWave;
    public float m_timeBetweenWaves;

    [Header("Spawn")]
    public GameObject m_spawnPrefab;
    public int m_spawnAmount;
    public float m_spawnInterval;

    public Emitter m_emitter;
}
