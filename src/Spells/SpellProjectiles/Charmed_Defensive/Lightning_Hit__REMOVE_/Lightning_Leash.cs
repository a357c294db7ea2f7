/*
 * Draws a static leash: Initialize copies the arc points into the LineRenderer, then raycasts up
 * to 20 units from this object toward the third point and passes any hit to CollisionDetected.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LightningLeash : ProjectileMover
{
    LineRenderer m_lineRend;

    public override void Initialize(Assets.Scripts.Spells.SpellBase_Projectile spell, Vector3[] archPositions, float speed, int dmg, int opponentId, float timeOffset)
    {
        m_initialized = true;
        m_bezierFollowTime = timeOffset;

        m_lineRend = this.GetComponent<LineRenderer>();

        if (m_lineRend == null)
            return;

        for (int i = 0; i < archPositions.Length; i++)
        {
            m_lineRend.SetPosition(i, archPositions[i]);
        }

        RaycastHit hit;
        var dir = (archPositions[2] - transform.position).normalized;
        if (Physics.Raycast(transform.position, dir, out hit, 20.0f))
        {
            CollisionDetected(hit);
        }
    }
}
