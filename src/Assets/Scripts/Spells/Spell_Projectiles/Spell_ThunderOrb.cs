/*
 * Chain projectile spell whose hold time raises the number of orbs from 1 up to 3. Firing aims at
 * the aim hit point and launches a chain of orbs: the first at full mana cost on a straight
 * midpoint, the later ones at a third of it with offset midpoints and random jitter. Each gap
 * between orbs shrinks as the chain grows. Reset, called on each press, restores the starting cost
 * and bounce count.
 */
using UnityEngine;
using System.Collections;

public class Spell_ThunderOrb : SpellBase_Projectile
{
    /// <summary>
    /// Starting values captured in Start so each cast can undo changes made during the previous
    /// one.
    /// </summary>
    private int m_startManaCost;
    private int m_startMaxBounces = 1;
    private float m_tempBounces = 1.0f;

    protected override void Start()
    {
        base.Start();
        m_startMaxBounces = m_maxBounces;
        m_startManaCost = m_manaCost;
    }

    public override void SpellPress()
    {
        // Reset runs first so the base checks use the starting cost.
        Reset();
        base.SpellPress();
    }

    protected override void IncreaseStat()
    {
        if (!m_casting) return;

        // Hold seconds map to orb count, e.g. 0.4 gives 1, 1.5 gives 2 and 3.4 gives 3.
        m_tempBounces += Time.deltaTime;
        if (m_tempBounces < 2.1f)
        {
            m_maxBounces = Mathf.Clamp(Mathf.CeilToInt(m_tempBounces), 1, 3);
        }
        else
        {
            m_maxBounces = Mathf.Clamp(Mathf.FloorToInt(m_tempBounces), 1, 3);
        }
    }

    protected override void FireStraight(int wielderId)
    {
        // Reset thread count.
        m_threadCount = 0;

        // New target will always be player hit point.
        m_spellArcPoints[0] = Wand.TipPos;
        // The hit point is also kept as the base for jittering later orbs.
        m_spellArcPoints[2] = m_player.Aim.CurrentHitPoint;
        m_threadedHitPoint = m_spellArcPoints[2];

        // Start projectile coroutine.
        StartCoroutine(FireThreadedProjectile(0.15f, true));
    }

    protected override IEnumerator FireThreadedProjectile(float waitTime, bool first)
    {
        // Integer division, e.g. a start cost of 10 makes later orbs cost 3.
        m_manaCost = first ? m_startManaCost : m_startManaCost / 3;

        // Running out of mana releases the spell and ends the chain.
        if (Wand.OutOfMana(m_manaCost))
        {
            SpellRelease();
            yield break;
        }

        m_spellArcPoints[1] = first ? MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2])
            : GetOffsettedMidpoint(m_spellArcPoints[0], m_spellArcPoints[2], 4);

        if (!first)
        {
            float randomRange = Random.Range(-0.65f, 0.65f);

            // Half the time the end point moves up to 0.65 sideways, otherwise up to 0.35
            // vertically.
            if (Random.Range(0, 2) == 0)
            {
                m_spellArcPoints[2] = m_threadedHitPoint + m_player.CameraRig.right * randomRange;
            }
            else
            {
                randomRange = Random.Range(-0.35f, 0.35f);
                m_spellArcPoints[2] = m_threadedHitPoint + Vector3.up * randomRange;
            }
        }

        Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive);

        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
        }
        else
        {
            CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
        }

        // Increase number of thread count.
        m_threadCount++;

        // E.g. at count 2 the delay is two thirds of m_threadedFireTime; it becomes the next
        // call's wait, varied by up to 0.05 seconds.
        float delay = m_threadedFireTime / (1f + (m_threadCount * 0.25f));
        // E.g. max bounces 3 stops after the third orb.
        if (m_threadCount >= m_maxBounces)
        {
            yield break;
        }

        yield return new WaitForSeconds(waitTime);
        StartCoroutine(FireThreadedProjectile(Random.Range(delay - 0.05f, delay + 0.05f), false));
    }

    private void Reset()
    {
        m_maxBounces = m_startMaxBounces;
        m_manaCost = m_startManaCost;
        m_tempBounces = 0;
    }
}
