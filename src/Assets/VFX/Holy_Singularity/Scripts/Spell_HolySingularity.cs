/*
 * Runs a spell that places a Holy Singularity in front of the camera. OnPress fixes the spawn
 * point and shows the hold effect there. OnRelease charges mana, removes the previous singularity
 * and spawns a new networked HolySingularity there. The prefab path is "VFX/" plus the spell name
 * with spaces removed, and the same path is used when warming the prefab up in Awake. Casting is
 * aborted when a match ends or the scene resets, through the SceneControl subscriptions made in
 * OnEnable.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class Spell_HolySingularity : SpellBase {
    [Header("Singularity")]
    public float m_singularityRadius = 6.0f;
    public float m_timeFrame = 30.0f;
    public float m_maxInstantiationDistance = 8;

    private GameObject m_singularityPrefab;
    private HolySingularity m_currentInstance;

    // Casting location where the singularity will spawn.
    private Vector3 m_spawnPoint;

    #region Events
    protected override void OnEnable() {
        base.OnEnable();
        // These handlers are removed again in OnDisable, so a disabled spell is not aborted by
        // scene events.
        SceneControl.onMatchEnd += this.AbortSpellCasting;
        SceneControl.onReset += this.AbortSpellCasting;
    }

    protected override void OnDisable() {
        base.OnDisable();
        SceneControl.onMatchEnd -= this.AbortSpellCasting;
        SceneControl.onReset -= this.AbortSpellCasting;
    }

    private void Awake() {
        // A temporary copy of the prefab is created, every direct child is switched on, and the
        // copy is destroyed at once. Only the loaded prefab reference is kept.
        m_singularityPrefab = Resources.Load("VFX/" + Name.Replace(" ", string.Empty)) as GameObject;
        var particles = Instantiate(m_singularityPrefab).transform;

        for(int i = 0; i < particles.childCount; i++) {
            particles.GetChild(i).gameObject.SetActive(true);
        }

        Destroy(particles.gameObject);
    }

    protected override void SetHoldEffectPosition() {
    }
    #endregion

    protected override void OnPress() {
        m_casting = true;

        // Clamp uses AimDistance - 0.5 as both value and lower bound, so the result is just the
        // smaller of that value and m_maxInstantiationDistance. For example, AimDistance 10 gives
        // 9.5, which is capped to 8, while AimDistance 5 gives 4.5. Because CanCast needs
        // AimDistance > 4, the offset is always above 3.5.
        m_spawnPoint = m_player.CameraRig.position + m_player.CameraRig.forward * Mathf.Clamp(m_player.Aim.AimDistance - 0.5f,
            m_player.Aim.AimDistance - 0.5f, m_maxInstantiationDistance);

        if (m_castEffector != null) {
            m_castEffector.transform.position = m_spawnPoint;
            SetHoldEffectActive(true);
        }
    }
    protected override void OnHold() { }
    /// <summary>
    /// Abort runs first, so m_casting is already false and the hold effect hidden before mana is
    /// charged and the singularity spawned.
    /// </summary>
    protected override void OnRelease() {
        AbortSpellCasting();
        Wand.Wielder.ChangeMana(-m_manaCost, false);
        Wand.Wielder.SetAnimationState("CastSpell", false);

        // Abort current instance and instantiate new.
        if(m_currentInstance != null) {
            m_currentInstance.ManualDestroy();
        }

        InstantiateSingularity();
    }

    private void InstantiateSingularity() {
        // Nothing is spawned if this spell's view has left the local view list or no wand holds
        // the spell.
        if (this.photonView.removedFromLocalViewList || Wand == null) {
            return;
        }

        m_currentInstance = NetworkUtils.Instantiate("VFX/" + Name.Replace(" ", string.Empty), m_spawnPoint, Quaternion.identity).GetComponent<HolySingularity>();
        // The new instance receives this spell and is tracked so the next release can destroy it.
        m_currentInstance.Instantiate(this);
    }

    #region AOE Construction and Destruction
    public override void AbortSpellCasting(bool discret = false) {
        if (Wielder.m_mode == PlayerMode.DesktopPlayer) {
            // Desktop players must reset their input before the next cast.
            InputManager.Instance.ResetRequired = true;
        }

        SetHoldEffectActive(false);
        m_casting = false;
    }
    #endregion

    #region Spell States
    public override void OnSpellSelect() {
        m_player.Aim.SetActive(false);
    }
    #endregion

    /// <summary>
    /// A cast is refused while one is in progress, or when the aim point is 4 units away or closer.
    /// </summary>
    public override bool CanCast() {
        return 
            !m_casting &&
            m_player.Aim.AimDistance > 4.0f;
    }
}
