/*
 * An interact object that fires a burst of projectiles straight ahead when used. Each Fire
 * coroutine launches one projectile, waits m_fireInterval, then starts a fresh Fire, until
 * m_maxProjectiles shots have gone out. The shooter stays non-interactable during the burst. With
 * the defaults, shots leave at 0, 2, 4 and 6 s, and at 8 s the fifth Fire finds the count reached,
 * clears m_fireCoroutine and re-enables interaction.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Platform;
using Assets.Scripts.Spells;
using Assets.Scripts.Utils;
using Assets.Scripts.WandsInput;
using System.Collections;
using UnityEngine;

public class ProjectileShooter : InteractObject
{
    [Header("Projectile Shooter")]
    public SpellBase_Projectile m_projectile;
    public float m_fireInterval = 2.0f;
    public int m_maxProjectiles = 4;

    private int m_currentProjectileIndex = 0;
    private Vector3[] m_archPositions;
    /// <summary>
    /// Holds the first Fire coroutine of a burst; it only marks the shooter as busy, because later
    /// shots run in newly started coroutines.
    /// </summary>
    private Coroutine m_fireCoroutine;
    private GameObject m_projectilePrefab;

    protected override void OnDisable()
    {
        StopAllCoroutines();
        // Disabling mid-burst stops every chained Fire and restores interactability, so the next
        // Interact starts a fresh burst.
        if (m_fireCoroutine != null)
        {
            m_fireCoroutine = null;
            SetInteractable(true);
        }
    }

    private IEnumerator Fire()
    {
        if (m_currentProjectileIndex >= m_maxProjectiles)
        {
            m_fireCoroutine = null;
            SetInteractable(true);
            yield break;
        }

        m_currentProjectileIndex++;

        if (m_projectilePrefab == null)
            m_projectilePrefab = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Spells, m_projectile.Type.ToString().Replace("Spell_", string.Empty));

        var go = Instantiate(m_projectilePrefab, transform.position + transform.forward, Quaternion.identity);
        // The three points lie on one line. Facing +z from the origin, they are (0,0,1), (0,0,5.5)
        // and (0,0,10).
        m_archPositions = new Vector3[3];
        m_archPositions[0] = transform.position + transform.forward;
        m_archPositions[2] = transform.position + transform.forward * 10;
        m_archPositions[1] = MathUtils.GetMidPoint(m_archPositions[0], m_archPositions[2]);

        go.GetComponent<ProjectileMover>().Initialize(
            m_projectile, 
            m_archPositions, 
            m_projectile.m_moveSpeed, 
            m_projectile.m_spellDmg, 
            -1, 
            0);

        yield return new CustomWaitForSeconds(m_fireInterval);
        StartCoroutine(Fire());
    }

    protected override void Interact()
    {
        // Ignored while a burst is running.
        if (m_fireCoroutine != null)
            return;

        m_currentProjectileIndex = 0;
        m_fireCoroutine = StartCoroutine(Fire());
        SetInteractable(false);
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (m_fireCoroutine != null)
            return;
        
        m_currentProjectileIndex = 0;
        m_fireCoroutine = StartCoroutine(Fire());
        SetInteractable(false);
    }
}
