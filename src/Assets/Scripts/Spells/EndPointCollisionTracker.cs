/*
 * Moves a trigger sphere at the end point of a cone spell and, while that sphere overlaps
 * something, routes damage to the spell. Init must run first: it caches the Rigidbody, the
 * SphereCollider, the first child's particle system and the AudioSource, and it starts with
 * collision and effects off. Trigger enter and exit start and stop the hit effect. Trigger stay
 * resolves the touched collider to the component that takes damage and calls DealDamage on every
 * physics step. A hit player's Wielder is remembered so that its continuous-hit sound can be
 * aborted when contact changes.
 */
using Assets.Scripts.Player;
using Assets.Scripts.Spells;
using UnityEngine;

public class EndPointCollisionTracker : MonoBehaviour
{
    private SpellBase_Cone m_spell;
    private ParticleSystem m_hitEffect;
    private AudioSource m_hitSfx;
    private SphereCollider m_collider;
    private Rigidbody m_rigidBody;

    private float m_moveSpeed;
    private Wielder m_hitWielder;

    public void Init(SpellBase_Cone spell, float moveSpeed, Vector3 scale)
    {
        m_spell = spell;
        m_moveSpeed = moveSpeed;
        transform.localScale = scale;
        m_rigidBody = GetComponent<Rigidbody>();
        m_collider = GetComponent<SphereCollider>();
        SetCollisionActive(false);
        m_hitEffect = transform.GetChild(0).GetComponent<ParticleSystem>();
        m_hitSfx = gameObject.GetComponent<AudioSource>();
        SetHitEffectActive(false, false);
    }

    private void OnTriggerEnter(Collider col)
    {
        ClearHitObjects();
        // The hit sound plays only for tags that can take damage; any other collider gets just the
        // particle effect.
        SetHitEffectActive(true, col.CompareTag("Player") || col.CompareTag("Dummy") || col.CompareTag("Shield") || col.CompareTag("Destructable"));
    }

    private void OnTriggerExit(Collider col)
    {
        ClearHitObjects();
        SetHitEffectActive(false, false);
    }

    /// <summary>
    /// This runs on every physics step while the overlap lasts, so DealDamage is called repeatedly
    /// for as long as contact lasts.
    /// </summary>
    private void OnTriggerStay(Collider col)
    {
        Object colObj = null;
        if (col.CompareTag("Player"))
        {
            colObj = col.GetComponentInParent<PlayerControl>();
            if (colObj != null && colObj is PlayerControl)
            {
                Wielder wielder = (colObj as PlayerControl).Wielder;
                // The previous wielder's continuous-hit sound is aborted only when a different
                // wielder is touched, so staying on the same player keeps it running.
                ClearHitObjects(m_hitWielder != wielder);
                m_hitWielder = wielder;
                m_spell.DealDamage(m_hitWielder);
                return;
            }
            else
            {
                // A Player-tagged collider with no PlayerControl parent is treated as a Dummy.
                ClearHitObjects();
                colObj = col.GetComponentInParent<Dummy>();
            }
        }
        else
        {
            ClearHitObjects();
            switch (col.tag)
            {
                case "Dummy":
                    colObj = col.GetComponent<Assets.Scripts.Player.TrainingDummy>();
                    break;
                case "Shield":
                    colObj = col.GetComponentInParent<Assets.Scripts.Spells.SpellBase_Defense>();
                    break;
                case "Destructable":
                    colObj = col.GetComponentInParent<TurretBase>();
                    break;
                default:
                    // Any other tag stops the hit sound and leaves colObj null for DealDamage.
                    PlaySfx(false);
                    break;
            }
        }
        m_spell.DealDamage(colObj);
    }

    public void SetPosition(Vector3 newPosition, bool lerp)
    {
        if (m_rigidBody == null) { return; }
        if (lerp)
        {
            // The speed factor is the gap times 0.1, clamped to 0.5–3. A gap of 10 gives a factor
            // of 1; a gap of 2 gives 0.2, raised to 0.5; a gap of 50 gives 5, capped at 3.
            m_rigidBody.position = Vector3.MoveTowards(m_rigidBody.position, newPosition, Time.deltaTime * m_moveSpeed * Mathf.Clamp((newPosition - m_rigidBody.position).magnitude * 0.1f, 0.5f, 3f));
        }
        else
        {
            m_rigidBody.position = newPosition;
        }
    }

    public void SetCollisionActive(bool enable)
    {
        if (m_collider == null) { return; }
        m_collider.enabled = enable;
        // Turning collision off also stops the particles and the sound.
        if (!enable)
        {
            SetHitEffectActive(enable, false);
        }
    }

    public void SetHitEffectActive(bool enable, bool playSfx = false)
    {
        // This does nothing until Init has found both the particle system and the AudioSource.
        if (m_hitEffect == null || m_hitSfx == null) { return; }
        if (enable)
        {
            m_hitEffect.Play(true);
            if (playSfx)
            {
                PlaySfx(true);
            }
        }
        else
        {
            m_hitEffect.Stop(true);
            PlaySfx(false);
        }
    }

    private void PlaySfx(bool enable)
    {
        if (m_hitSfx == null) { return; }
        if (enable)
        {
            m_hitSfx.Play();
        }
        else
        {
            m_hitSfx.Stop();
        }
    }

    public void ClearHitObjects(bool clearWielder = true)
    {
        if (clearWielder && m_hitWielder != null && m_hitWielder.Player != null)
        {
            m_hitWielder.Player.SfxHandler.AbortContinuousHit();
            m_hitWielder = null;
        }
    }
}
