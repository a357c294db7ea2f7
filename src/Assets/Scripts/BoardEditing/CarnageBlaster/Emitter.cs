/*
 * Runs timed enemy waves: EnableEmitter finds a Wielder target and starts a coroutine that spawns
 * batches of the prefab and hands each one the target. After the last wave, or on match end or
 * reset, the object deactivates, and Wave reads that as a finished wave.
 */
using System.Collections;
using UnityEngine;

public class Emitter : MonoBehaviour
{
    [Header("Wave")]
    public int m_numberOfWaves;
    public float m_timeBeforeWave;
    public float m_timeBetweenWaves;

    [Header("Spawn")]
    public GameObject m_spawnPrefab;
    public int m_spawnAmount;
    public float m_spawnInterval;

    Coroutine m_emitterCoroutine;

    Wielder m_target;

    int m_currentWave = 1;

    void OnEnable()
    {
        SceneControl.onMatchEnd += ResetEmitter;
        SceneControl.onReset += ResetEmitter;
    }

    void OnDisable()
    {
        SceneControl.onMatchEnd -= ResetEmitter;
        SceneControl.onReset -= ResetEmitter;
    }

    /// <summary>
    /// Deactivating also fires OnDisable, which removes these handlers.
    /// </summary>
    void ResetEmitter()
    {
        StopAllCoroutines();

        m_emitterCoroutine = null;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Call this before EnableEmitter so the next run uses these values.
    /// </summary>
    public void SetValues(EmitterTemplate template)
    {
        m_numberOfWaves = template.m_numberOfWaves;
        m_timeBeforeWave = template.m_timeBeforeWave;
        m_timeBetweenWaves = template.m_timeBetweenWaves;

        m_spawnPrefab = template.m_spawnPrefab;
        m_spawnAmount = template.m_spawnAmount;
        m_spawnInterval = template.m_spawnInterval;
    }

    public void EnableEmitter()
    {
        if(m_target == null)
        {
            m_target = FindObjectOfType<Wielder>();
        }

        if(m_spawnPrefab == null || m_target == null)
        {
            return;
        }

        if (m_emitterCoroutine != null)
        {
            StopCoroutine(m_emitterCoroutine);
        }

        m_currentWave = 1;
        
        // This must come before StartCoroutine, which fails on an inactive object.
        gameObject.SetActive(true);
        m_emitterCoroutine = StartCoroutine(StartEmitter(m_timeBeforeWave));
    }

    IEnumerator StartEmitter(float initialSpawnDelay)
    {
        yield return new WaitForSeconds(initialSpawnDelay);

        for (int i = 0; i < m_spawnAmount; i++)
        {
            GameObject go = Instantiate(m_spawnPrefab, transform.position + Random.insideUnitSphere * 3f, Quaternion.identity) as GameObject;

            // A failed spawn, or one without EnemyControl, ends the run but leaves the object
            // active.
            if(go == null)
            {
                yield break;
            }

            EnemyControl enemy = go.GetComponentInChildren<EnemyControl>();

            if(enemy == null)
            {
                yield break;
            }

            enemy.AssignTarget(m_target);

            // This wait also follows the last spawn, so waves are spaced by m_spawnInterval plus
            // m_timeBetweenWaves plus 0.01 s.
            yield return new WaitForSeconds(m_spawnInterval);
        }

        // With 3 waves, waves 1, 2 and 3 run; a value of 0 or 1 still gives one wave.
        if(m_currentWave >= m_numberOfWaves)
        {
            gameObject.SetActive(false);
            yield break;
        }

        m_currentWave++;
        yield return new WaitForSeconds(m_timeBetweenWaves);
        m_emitterCoroutine = StartCoroutine(StartEmitter(0.01f));
    }
}
