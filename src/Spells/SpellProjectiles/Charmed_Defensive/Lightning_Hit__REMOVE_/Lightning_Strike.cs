/*
 * An instant lightning bolt. Initialize stores the arc and the spell's settings, then schedules
 * LightningHit. LightningHit raycasts and draws either a bolt bent to the hit point or the full
 * arc. DestroyAfterTime fades the line out before removing it.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Enums;
using DG.Tweening;

[RequireComponent(typeof(LineRenderer))]
public class LightningStrike : ProjectileMover
{
    LineRenderer m_lineRenderer;

    public override void Initialize(Assets.Scripts.Spells.SpellBase_Projectile spell, Vector3[] archPositions, float speed, int damage, int opponentID, float timeOffset)
    {
        m_initialized = true;

        SetBezierPointsAndLength(archPositions);

        PlayInitEffect(archPositions[0]);

        //Setting up values
        m_spellDmg = damage;

        if (spell != null)
        {
            m_spell = spell;
            m_hitMask = spell.HitMask;

            // When the bolt aims at someone other than the caster, the caster's own player layer,
            // such as Player1 for index 1, is taken out of the hit mask.
            if (opponentID != spell.Wielder.ViewID)
                m_hitMask -= 1 << LayerMask.NameToLayer(string.Format("Player{0}", spell.Wielder.GetIndex()));

            m_behaviour = ProjectileBehaviour.Instant;
            m_projectileView = spell.photonView;
            m_collisionRadius = spell.m_collisionRadius;
            m_bezierFollowTime = Mathf.Clamp01(timeOffset);
        }

        m_collisionActive = true;

        transform.LookAt(P2);

        SetProjectileActive(opponentID);

        // The spell's move speed acts here as a delay in seconds before the strike.
        Invoke("LightningHit", spell != null ? spell.m_moveSpeed : speed);
    }

    void LightningHit()
    {
        RaycastHit hitInfo;
        if (DetectCollision(out hitInfo, float.PositiveInfinity))
        {
            // The bent line keeps P0, moves its bend to halfway between P1 and the hit, and ends
            // at the hit point.
            DrawLine(new Vector3[3] { P0, MathUtils.GetMidPoint(P1, hitInfo.point), hitInfo.point });
            transform.position = hitInfo.point;
            CollisionDetected(hitInfo);
        }
        else
        {
            DrawLine(Points);

            m_followPath = true;
        }
    }

    void DrawLine(Vector3[] archPositions)
    {
        m_lineRenderer = this.GetComponent<LineRenderer>();

        for (int i = 0; i < archPositions.Length; i++)
        {
            m_lineRenderer.SetPosition(i, archPositions[i]);
        }
    }

    protected override IEnumerator DestroyAfterTime(float waitTime, bool explode = false)
    {
        yield return new CustomWaitForSeconds(waitTime);

        // A zero wait destroys the bolt at once. Otherwise the line's _TintColor fades out over
        // 0.5 s before it is destroyed.
        if (waitTime == 0.0f)
        {
            DestroyProjectile(explode);
            yield break;
        }

        if (m_lineRenderer != null)
            m_lineRenderer.material.DOFade(0.0f, "_TintColor", 0.5f).OnComplete(DestroyProjectile);
    }

    /// <summary>
    /// This parameterless overload exists so it can serve as the tween's OnComplete callback.
    /// </summary>
    void DestroyProjectile()
    {
        DestroyProjectile(false);
    }
}
