/*
 * Drives a summoned turret that spins continuously. Initialize copies settings from the casting
 * spell, plus projectile damage and durability when it is a SpellBase_Summon, and starts the
 * effect. Each unpaused Update calls Rotate. There the owner, or an offline game, spins the turret
 * pivot and eases the effect object back to its starting rotation, while other clients interpolate
 * toward the rotations received in SerializeView. Enabling the prison stops free fire; disabling
 * it reruns SetEffectActive.
 */
using UnityEngine;
using Photon;
using Assets.Scripts.Tiles;

public class Oxymora : Summoned
{
    #region Vars

    /// <summary>
    /// m_networkRotation is what non-owning clients follow; m_targetRotation is the effect object's
    /// local rotation at Start, which the owner eases back to.
    /// </summary>
    Quaternion m_networkRotation,
               m_targetRotation;

    #endregion

    protected override void Start()
    {
        base.Start();

        // Don't bother copying these, as they might not be fully in sync
        //  at this point
        m_targetRotation = m_effectObject.transform.localRotation;
    }
    /// <summary>
    /// Replaces the base Update without calling it, so only rotation runs each frame.
    /// </summary>
    protected override void Update()
    {
        if (IsPaused)
            return;

        Rotate();
    }

    protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (m_effectObject == null)
            return;

        // We are sending to the network
        if (stream.isWriting)
        {
            stream.SendNext(m_effectObject.transform.rotation);
        }
        // Someone elses are sending to us
        else
        {
            m_networkRotation = (Quaternion)stream.ReceiveNext();
        }
    }

    public override void SetPrisonActive(bool enable)
    {
        base.SetPrisonActive(enable);
        if (enable)
        {
            m_turret.FreeFire = false;
        }
        else
        {
            // Restart our oxymora 
            //  when pertification was deactivated
            StartCoroutine(SetEffectActive(Spell, true));
        }
    }

    /// <summary>
    /// Timed destruction is scheduled only for a positive time frame, so zero keeps the turret
    /// until destroyed another way. HasDeployed is set at once since there is no trigger step.
    /// </summary>
    public override void Initialize(Tile_AreaEffect spell, Tile affectedTile)
    {
        if (spell == null || affectedTile == null)
        {
            ManualDestroy(); return;
        }

        m_affectedTile = affectedTile;
        m_affectedTile.SetEffectOccupied(true, this);

        // Grab values from our creator
        Spell = spell;
        m_behaviour   = spell.m_effectBehaviour;
        m_dmgType     = spell.m_dmgType;
        m_timeFrame   = spell.m_timeFrame;
        m_startDmg    = spell.m_dmgInflict;
        m_dmgInflict  = m_startDmg;
        m_maxDmgInflict = spell.m_maxDamageInflict;
        m_blockTeleport = spell.m_blockTeleport;
        m_hitMask = spell.Wand.m_hitMask;

        var summonProperties = spell as SpellBase_Summon;
        if (summonProperties != null)
        {
            m_turret.m_spellDmg = summonProperties.ProjectileDamage;
            Durability = summonProperties.Durability;

            m_startDurability = Durability;
        }

        if (m_affectedTile.IsElevatorTile)
            transform.SetParent(m_affectedTile.transform);

        if (m_timeFrame > 0)
            LatentDestroyHandler(m_timeFrame, false);

        PlaySound("oxymora_cast");
        StartCoroutine(SetEffectActive(spell, true));
        HasDeployed = true;
    }

    protected override void Rotate()
    {
        if (m_turret == null) return;

        // Deactivate the prison if it is still active without its source
        if (IsPrisonActive &&
            m_affectedTile.m_activeEffectHandlers.Count < 2)
        {
            SetPrisonActive(false);
        }

        if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal)
        {
            // Transform.Rotate takes degrees, so m_rotationSpeed 90 at 60 fps turns the pivot
            // about 1.5 degrees a frame. The effect object is eased only while its dot with the
            // start rotation is under 0.95.
            m_turret.RotationPivot.Rotate(Vector3.up, Time.deltaTime * m_rotationSpeed, Space.Self);

            if (Quaternion.Dot(m_effectObject.transform.localRotation, 
                               m_targetRotation) < 0.95f)
            {
                m_effectObject.transform.localRotation = Quaternion.Lerp(m_effectObject.transform.localRotation, 
                                                             m_targetRotation, Time.deltaTime * m_rotationSpeed);
            }

            m_networkTurretRotation = m_turret.RotationPivot.rotation;
            if (m_effectObject != null)
            {
                m_networkRotation = m_effectObject.transform.localRotation;
            }
        }
        else
        {
            // Remote clients close part of the gap each frame: at 60 fps about a tenth for the
            // pivot (deltaTime * 6) and a fifth for the effect object.
            m_turret.RotationPivot.rotation = Quaternion.Lerp(m_turret.RotationPivot.rotation, 
                                                              m_networkTurretRotation, Time.deltaTime * 6);
            if (m_effectObject != null)
            {
                m_effectObject.transform.localRotation = Quaternion.Lerp(m_effectObject.transform.rotation,
                                                                         m_networkRotation, Time.deltaTime * 12);
            }
        }
    }
}
