/*
 * Marks a spawn location, tracks whether an enemy holds it and which one, and draws a red sphere
 * in the editor.
 */
using UnityEngine;

namespace Lobby
{
    public class SurvivalSpawnPoint : MonoBehaviour
    {
        public bool m_occupied;
        public Enemy m_enemy;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.5f);
        }
    }
}
