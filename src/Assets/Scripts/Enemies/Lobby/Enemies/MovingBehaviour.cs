/*
 * Enemy that alternates between waiting, shooting and gliding. When the shoot timer passes its
 * interval, it fires, draws a new interval and picks a random nearby destination. It then pauses
 * for the stop delay and moves there over the movement duration, shaped by the curve.
 */
using UnityEngine;

namespace Lobby
{
    public class MovingBehaviour : MovementBehaviour
    {
        private bool m_isMoving;

        private Vector3 m_startPosition;
        private Vector3 m_targetPosition;
        private float m_t;
        private float m_stopTimer;

        protected override void Update()
        {
            // While the stop delay runs, everything freezes, including the shoot timer.
            if (m_stopTimer > 0f)
            {
                m_stopTimer -= Time.deltaTime;
                return;
            }

            if (m_isMoving)
            {
                m_t += Time.deltaTime;
                // Normalizes elapsed time before sampling the curve. With a duration of 2 and m_t
                // of 1, the curve is evaluated at 0.5.
                float time = m_enemyData.m_movementCurve.Evaluate(m_t / m_enemyData.m_movementDuration);
                transform.position = Vector3.Lerp(m_startPosition, m_targetPosition, time);
                if (m_t >= m_enemyData.m_movementDuration)
                {
                    m_t = 0f;
                    m_isMoving = false;
                }
            }
            else
            {
                if (m_shootTimer > m_shootTime)
                {
                    m_shootTimer = 0f;
                    Shoot();
                    m_shootTime = m_enemyData.m_fireRate * UnityEngine.Random.Range(0.9f, 1.1f);

                    m_startPosition = transform.position;
                    // Each component lies between -0.5 and 0.5, so the step is at most about 0.87
                    // times the movement distance.
                    Vector3 direction = (new Vector3(UnityEngine.Random.value, UnityEngine.Random.value,
                        UnityEngine.Random.value)) - Vector3.one * 0.5f;
                    m_targetPosition = transform.position + direction * m_enemyData.m_movementDistance;
                    m_stopTimer = m_enemyData.m_stopDelay;
                    m_isMoving = true;
                }

                // The timer only advances while the enemy is not moving.
                m_shootTimer += Time.deltaTime;
            }
        }
    }
}
