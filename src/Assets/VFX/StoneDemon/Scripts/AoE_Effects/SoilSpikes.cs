/*
 * Handles an area effect on one tile that strikes whoever stands on it. It first finds a target:
 * the tile occupant, a StoneDemon in single player, or the view registered for the tile in
 * multiplayer. After the activation delay it waits until a target is known and no longer
 * invincible. It then deals damage once, raises the spikes for the length of its audio clip,
 * lowers them, restores teleport and destroys itself. When connected, ownership moves to the
 * client that owns the target. Damage and network destruction then run only on that client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class SoilSpikes : AreaEffectHandler {

    [Header("Soil Spikes")]
    public Spike[] m_spikes;

    private PhotonView m_targetView;

    public bool HasDeployed { get; private set; }

    #region Event Methods
    public override void Initialize(Tile_AreaEffect creator, Tile affectedTile) {
        // HasTriggered is set before base.Initialize. Until SetEffectActive clears it after the
        // delay, OnTargetEnter only refreshes the target.
        HasDeployed = false;
        HasTriggered = true;

        base.Initialize(creator, affectedTile);
        // Spikes are gathered from the effect object when one exists, and from this object
        // otherwise.
        m_spikes = m_effectObject != null ? m_effectObject.GetComponentsInChildren<Spike>() :
            gameObject.GetComponentsInChildren<Spike>();
    }
    #endregion

    /// <summary>
    /// Tries three sources in order: the tile occupant, then a StoneDemon (single player), then the
    /// occupied-tile map (networked). Only the occupant path sets m_target. The other paths set
    /// only m_targetView.
    /// </summary>
    private void GetTarget() {
        // If the tile is occupied.
        if (m_affectedTile.Occupant != null) {
            m_targetView = m_affectedTile.Occupant.photonView;
            m_target = m_affectedTile.Occupant;
            return;
        }

        // If the target has not been instantiated yet.
        if (GameControl.IsSinglePlayer) {
            AreaEffectHandler targetHandler = null;

            // With exactly one handler on the tile, that handler is used if it is a StoneDemon.
            // Otherwise the scene is searched. With several handlers, the first StoneDemon in the
            // list wins. With none, no target is set.
            if (m_affectedTile.m_activeEffectHandlers.Count == 1) {
                targetHandler = m_affectedTile.m_activeEffectHandlers[0];

                if (targetHandler is StoneDemon) {
                    m_targetView = targetHandler.photonView;
                } else {
                    // Probably because the demon isn't in range.
                    var stoneDemon = FindObjectOfType<StoneDemon>();

                    if (stoneDemon != null) {
                        m_targetView = stoneDemon.photonView;
                    }
                }
            } else if (m_affectedTile.m_activeEffectHandlers.Count > 1) {
                // Loop through the collection, get the stone demon.
                foreach (var entry in m_affectedTile.m_activeEffectHandlers) {
                    if (entry is StoneDemon) {
                        m_targetView = entry.photonView;
                        return;
                    }
                }
            }
        } else {
            // The tile's view ID is the key for the ID of the occupying view.
            var viewID = SceneControl.Instance.m_occupiedTiles[m_affectedTile.photonView.viewID];
            m_targetView = PhotonView.Find(viewID);
        }
    }

    public override void OnTargetEnter() {
        if (m_affectedTile == null || !m_affectedTile.IsOccupied) {
            return;
        }

        // After the first trigger, later entries only refresh the target and skip the ownership
        // transfer.
        if (HasTriggered) {
            GetTarget();
            return;
        }

        HasTriggered = true;

        GetTarget();

        if (m_targetView == null) {
            return;
        }

        // Ownership goes to the target's owner only on the client that owns the target. That same
        // client is then the one that passes the ownership check in DealDamage and destroys the
        // object.
        if (NetworkUtils.ConnectedToGame && m_targetView.owner.isLocal) {
            photonView.TransferOwnership(m_targetView.owner);
        }
    }

    public override void OnTargetLeft() {
        base.OnTargetLeft();

        if (m_targetView != null) {
            m_targetView = null;
        }
    }

    private void DealDamage() {
        // When connected, damage is applied only where the target view is known and owned locally.
        // Offline, it always proceeds.
        if (NetworkUtils.ConnectedToGame && (m_targetView == null || !m_targetView.owner.isLocal)) {
            return;
        }

        var dummy = string.Empty;

        // With zero damage nothing is hit and nothing is counted toward m_dmgDealt.
        if (m_dmgInflict == 0) {
            return;
        }

        if (m_target != null) {
            if (!m_target.TakeDamage(m_dmgType, m_dmgInflict, Vector3.up, out dummy)) {
                HasTriggered = false; // If bangai prison is active to block damage.
            } else {
                // Damage is added only when TakeDamage accepts it. DestroyAfterTime later credits
                // the spell with this total.
                m_dmgDealt += m_dmgInflict;
            }
        }
        else if (m_targetView != null) {
            if (m_targetView.CompareTag("Player")) {
                m_targetView.GetComponent<Dummy>().OnHit(m_dmgInflict);
            }
            else if (m_targetView.CompareTag("Destructable")) {
                m_targetView.SendMessage("OnHit", m_dmgInflict, SendMessageOptions.DontRequireReceiver);
            }
            else if(m_targetView.name.Contains("Demon")) {
                var demon = m_targetView.GetComponent<StoneDemon>();

                if(demon != null) {
                    demon.Turret.OnHit(m_dmgInflict);
                }
            }
        }
    }

    #region Effect Setting Methods
    protected override IEnumerator SetEffectActive(Tile_AreaEffect creator, bool enable) {
        var initialWait = new WaitForSeconds(creator.m_effectActivationDelay);
        var waitShort = new WaitForSeconds(.1f);

        PlaySound("soil_spikes_incoming");

        yield return initialWait;

        // Clearing HasTriggered here lets a target entering after the delay run the full
        // OnTargetEnter path.
        HasTriggered = false;

        // This waits one frame at a time with no timeout. The sequence stops here until GetTarget
        // finds a view.
        while (m_targetView == null) {
            yield return null;
        }

        if (m_target != null) {
            // Teleport is turned off before the strike. EnableTeleport turns it back on when the
            // spikes retract or the effect is destroyed.
            m_target.SetTeleportActive(false);

            // The invincibility wait only applies while the match is running. If the match is not
            // started, the strike goes ahead anyway.
            while (SceneControl.Instance.MatchStarted &&
                m_target.IsInvincible) {
                yield return null;
            }
        }

        yield return waitShort;

        DealDamage();
        PlaySound("soil_spikes_up");
        SetSpikesActive(true);

        HasDeployed = true;
        // The spikes stay up for the length of the current audio clip. With no audio source they
        // drop in the same frame.
        if (m_aoeAudioSource != null) {
            yield return new WaitForSeconds(m_aoeAudioSource.clip.length);
        }

        PlaySound("soil_spikes_down");
        SetSpikesActive(false);
        EnableTeleport();

        yield return waitShort;

        ManualDestroy();
    }

    private void SetSpikesActive(bool enable) {
        if (m_spikes == null || m_spikes.Length == 0) {
            return;
        }

        foreach (var spike in m_spikes) {
            spike.ActivateSpike(enable);
        }
    }
    #endregion

    #region Destruction
    /// <summary>
    /// Both destroy paths stop the running sequence first, so no further damage or spike changes
    /// happen. This path waits for the audio to finish. ManualDeactivation passes immediate and
    /// skips that wait.
    /// </summary>
    public override void ManualDestroy() {
        StopAllCoroutines();
        StartCoroutine(DestroyAfterTime(0, false));
    }

    public override void ManualDeactivation() {
        StopAllCoroutines();
        StartCoroutine(DestroyAfterTime(0, true));
    }

    protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate = false) {
        yield return new WaitForSeconds(waitTime);

        // Marking the effect triggered stops OnTargetEnter from starting a new strike while the
        // effect is torn down.
        HasTriggered = true;

        EnableTeleport();

        if (m_dmgDealt > 0 && Spell != null) {
            Spell.AddTotalDamage((int)m_dmgDealt);
        }

        // The tile is released and the visuals hidden before the audio wait, so the tile is free
        // again while the sound finishes.
        m_affectedTile.SetEffectOccupied(false, this);
        m_effectObject.SetActive(false);

        if (!immediate) {
            while (m_aoeAudioSource.isPlaying) {
                yield return null;
            }
        }

        // Offline, the local copy always destroys itself. Online, only the owner does, which is
        // the target's owner if ownership was transferred.
        if (!NetworkUtils.ConnectedToGame || photonView.isMine) {
            NetworkUtils.DestroyObject(gameObject);
        }
    }

    /// <summary>
    /// Teleport stays blocked during a countdown, and while any effect on the tile comes from
    /// Petrifying Prison. Otherwise it is restored on m_target, or on the tile occupant if m_target
    /// is null.
    /// </summary>
    protected override void EnableTeleport() {
        if (CountdownHandler.Instance.IsCountdownActive) {
            return;
        }

        if (m_affectedTile.m_activeEffectHandlers.Exists(x => x.Spell.Type == Spells.Spell_PetrifyingPrison)) {
            return;
        }

        if (m_target != null) {
            m_target.SetTeleportActive(true);
        }
        else if (m_affectedTile.IsOccupied && m_affectedTile.Occupant != null) {
            m_affectedTile.Occupant.SetTeleportActive(true);
        }
    }
    #endregion
}
