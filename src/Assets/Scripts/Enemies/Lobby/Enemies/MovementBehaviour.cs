/*
 * Shared base for enemy movement. It stores the target and data passed to Setup, keeps a jittered
 * shooting interval, and fires projectiles along a three-point path. Enemy calls UpdateBehaviour
 * every frame. That skips all work when the target is gone and otherwise runs the subclass's
 * Update, which decides when to call Shoot and reset the timer.
 */
using System;
using Assets.Scripts.Spells;
using UnityEngine;

namespace Lobby
{
    public abstract class MovementBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Length of the current shooting interval, redrawn after each shot.
        /// </summary>
        protected float m_shootTime;
        /// <summary>
        /// Seconds accumulated toward the next shot.
        /// </summary>
        protected float m_shootTimer;
        protected EnemyData m_enemyData;
        protected Transform m_target;

        protected abstract void Update();

        private void Awake()
        {
            // Behaviour is driven only through UpdateBehaviour, not by the engine's frame loop.
            enabled = false;
        }

        public void Setup(Transform target, EnemyData enemyData)
        {
            m_target = target;
            m_enemyData = enemyData;
            // A fire rate of 2 gives a first interval between 1.8 and 2.2 seconds.
            m_shootTime = m_enemyData.m_fireRate * UnityEngine.Random.Range(0.9f, 1.1f);
        }

        public void UpdateBehaviour()
        {
            // Unity's null check also treats a destroyed target as null, so a dead target halts
            // movement and shooting alike.
            if (m_target == null)
            {
                return;
            }

            Update();
        }

        protected void Shoot()
        {
            var projectile = Instantiate(m_enemyData.m_projectilePrefab, transform.position,
                Quaternion.identity);
            var projectileMover = projectile.GetComponent<ProjectileMover>();
            var direction = (m_target.position - transform.position).normalized;
            // The path starts one unit from the enemy, in the direction of the target.
            var startPosition = transform.position + direction;
            // Aims half a unit below the target transform.
            var targetPosition = m_target.position - Vector3.up * 0.5f;
            var arch = GetArchPoints(startPosition, targetPosition);
            projectileMover.Initialize(
                GetComponentInChildren<SpellBase_Projectile>(),
                arch,
                m_enemyData.m_projectileSpeed,
                m_enemyData.m_damage,
                0, 0);
        }

        /// <summary>
        /// Returns start, midpoint and end. For Straight, the midpoint lies exactly halfway along
        /// the line.
        /// </summary>
        private Vector3[] GetArchPoints(Vector3 startPosition, Vector3 targetPosition)
        {
            Vector3 middlePoint = Vector3.Lerp(startPosition, targetPosition, 0.5f);
            switch (m_enemyData.m_attackType)
            {
                case AttackType.Straight:
                    break;
                case AttackType.Arching:
                    // The integer overload excludes its upper bound, so each axis shifts by a
                    // whole number from -5 to 4.
                    middlePoint.x += UnityEngine.Random.Range(-5, 5);
                    middlePoint.y += UnityEngine.Random.Range(-5, 5);
                    middlePoint.z += UnityEngine.Random.Range(-5, 5);
                    break;
            }

            return new Vector3[] { startPosition, middlePoint, targetPosition };
        }
    }
}
