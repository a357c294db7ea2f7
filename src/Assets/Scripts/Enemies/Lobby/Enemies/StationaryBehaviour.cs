/*
 * Enemy that stays put and fires at its target whenever its jittered interval elapses, then draws
 * a fresh interval.
 */
using UnityEngine;

namespace Lobby
{
    public class StationaryBehaviour : MovementBehaviour
    {
        protected override void Update()
        {
            if (m_shootTimer > m_shootTime)
            {
                m_shootTimer = 0f;
                Shoot();
                m_shootTime = m_enemyData.m_fireRate * UnityEngine.Random.Range(0.9f, 1.1f);
            }

            m_shootTimer += Time.deltaTime;
        }
    }
}
