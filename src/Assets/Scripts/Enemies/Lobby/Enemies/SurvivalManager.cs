/*
 * Runs the survival spawning loop. At Awake it gathers the spawn points under a root, then waits
 * until a Wielder exists. After that, each tick spawns one enemy at a random free point. On every
 * m_killsUntilBigWave-th tick, a wave of enlarged big enemies spawns instead. Each spawn point
 * records its occupant, and Enemy calls RemoveEnemy on death so the point becomes free again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.SpellConstructionSet;
using Assets.Scripts.Utils;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

namespace Lobby
{
    public class SurvivalManager : MonoBehaviour
    {
        [SerializeField] private Transform m_spawnPointsRoot;
        [SerializeField] private float m_bigWaveSize = 5;
        /// <summary>
        /// Compared against the spawn-tick counter, not kills. With 10, ticks 10, 20 and 30 produce
        /// big waves.
        /// </summary>
        [SerializeField] private float m_killsUntilBigWave = 10;
        [SerializeField] private Enemy m_enemyPrefab;
        [SerializeField] private Enemy m_bigEnemyPrefab;
        [SerializeField] private bool m_shouldSpawnEnemies = true;
        [SerializeField] private float m_spawnRate = 5;

        private Wielder m_wielder;
        /// <summary>
        /// Rises once per tick, even when a tick spawns several enemies or none.
        /// </summary>
        private int m_totalEnemiesSpawned;
        private List<SurvivalSpawnPoint> m_spawnPoints = new List<SurvivalSpawnPoint>();

        private void Awake()
        {
            foreach (var spawnpoint in m_spawnPointsRoot.GetComponentsInChildren<SurvivalSpawnPoint>())
            {
                m_spawnPoints.Add(spawnpoint);
            }
        }

        private void Start()
        {
            // Spawning begins only after the Wielder has been found.
            StartCoroutine(WaitForWielder(() => { StartCoroutine(SpawnEnemies()); }));
        }

        private IEnumerator SpawnEnemies()
        {
            // Checked once per tick, so clearing it stops the loop after the current wait.
            while (m_shouldSpawnEnemies)
            {
                m_totalEnemiesSpawned++;

                if (m_totalEnemiesSpawned % m_killsUntilBigWave == 0f)
                {
                    for (int i = 0; i < m_bigWaveSize; i++)
                    {
                        // Ends the wave early once every spawn point is occupied.
                        if (!m_spawnPoints.Any(p => !p.m_occupied)) break;
                        var spawnPoint = m_spawnPoints.Where(p => !p.m_occupied).GetRandomElement();
                        spawnPoint.m_occupied = true;
                        var enemy = Instantiate(m_bigEnemyPrefab, spawnPoint.transform.position, Quaternion.identity);
                        enemy.transform.localScale = Vector3.one * 3f;
                        spawnPoint.m_enemy = enemy;
                        // Enemies aim at the player's camera pivot.
                        enemy.Setup(this, m_wielder.Player.CameraPivotTransform.transform, m_totalEnemiesSpawned);
                    }
                }
                else
                {
                    // With every point full, the tick spawns nothing and waits. Its count has
                    // already been added, though, which can shift or skip the next big wave.
                    if (!m_spawnPoints.Any(p => !p.m_occupied)) { yield return new WaitForSeconds(m_spawnRate); continue; }
                    var spawnPoint = m_spawnPoints.Where(p => !p.m_occupied).GetRandomElement();
                    spawnPoint.m_occupied = true;
                    var enemy = Instantiate(m_enemyPrefab, spawnPoint.transform.position, Quaternion.identity);
                    spawnPoint.m_enemy = enemy;
                    enemy.Setup(this, m_wielder.Player.CameraPivotTransform.transform, m_totalEnemiesSpawned);
                }

                yield return new WaitForSeconds(m_spawnRate);
            }
        }

        private IEnumerator WaitForWielder(System.Action callback)
        {
            // Polls every 0.1 seconds until a Wielder appears in the scene.
            while (m_wielder == null)
            {
                m_wielder = FindObjectOfType<Wielder>();
                yield return new WaitForSeconds(0.1f);
            }

            // Multiplies mana regeneration by five for survival play.
            m_wielder.SetManaRegenMultiplier(5f);
            callback.Invoke();
        }

        public void RemoveEnemy(Enemy enemy)
        {
            if (enemy == null)
            {
                return;
            }

            // The enemy is expected to occupy one of the gathered spawn points.
            var match = m_spawnPoints.First(p => p.m_enemy == enemy);

            if (match != null)
            {
                match.m_occupied = false;
            }
        }
    }
}
