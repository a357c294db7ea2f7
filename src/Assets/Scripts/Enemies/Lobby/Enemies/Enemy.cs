/*
 * Holds an enemy's health, attaches the movement behaviour named in its data asset, and forwards
 * each frame to it. The spawning manager calls Setup first. When hits bring health to zero, the
 * enemy tells the manager to free its spawn point and then destroys itself.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Lobby
{
    public class Enemy : MonoBehaviour, IDestructableObject
    {
        [SerializeField] private EnemyData m_enemyData;

        private SurvivalManager m_manager;
        private MovementBehaviour m_movementBehaviour;
        private float m_currentHealth;

        /// <summary>
        /// Setup must have run before this first frame, because the behaviour it calls is created
        /// there.
        /// </summary>
        private void Update()
        {
            m_movementBehaviour.UpdateBehaviour();
        }

        /// <summary>
        /// The enemy number is accepted but not used here.
        /// </summary>
        public void Setup(SurvivalManager manager, Transform target, int enemyNumber)
        {
            m_manager = manager;
            m_currentHealth = m_enemyData.m_health;

            if (m_enemyData.m_movementType == MovementType.Moving)
            {
                m_movementBehaviour = gameObject.AddComponent<MovingBehaviour>();
            }
            else if (m_enemyData.m_movementType == MovementType.Stationary)
            {
                m_movementBehaviour = gameObject.AddComponent<StationaryBehaviour>();
            }

            m_movementBehaviour.Setup(target, m_enemyData);
        }

        public void OnHit(float damage)
        {
            // Damage is truncated toward zero before subtracting. A hit of 2.7 removes 2 health,
            // and a hit below 1 removes none.
            m_currentHealth -= (int)damage;
            if (m_currentHealth <= 0)
            {
                m_manager.RemoveEnemy(this);
                Destroy(gameObject);
            }
        }
    }
}
