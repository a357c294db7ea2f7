/*
 * Asset of per-enemy tuning: how the enemy moves, how and how often it shoots, and its health and
 * damage. Enemy and the movement behaviours read it.
 */
using UnityEngine;

namespace Lobby
{
    [CreateAssetMenu(fileName = "__EnemyData__", menuName = "Enemy/Create data object")]
    public class EnemyData : ScriptableObject
    {
        public AttackType m_attackType;
        public MovementType m_movementType;
        public float m_movementDistance;
        public float m_movementDuration;
        public AnimationCurve m_movementCurve;
        public float m_stopDelay;
        public SpecialBehaviour m_specialBehaviour;
        public int m_damage;
        public int m_health;
        public ProjectileMover m_projectilePrefab;
        /// <summary>
        /// Base seconds between shots. Each interval is this value scaled by a random 0.9 to 1.1
        /// factor.
        /// </summary>
        public float m_fireRate;
        public float m_projectileSpeed;
    }
}
