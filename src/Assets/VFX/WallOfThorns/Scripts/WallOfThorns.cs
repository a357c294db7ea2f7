/*
 * Handles an area effect that occupies a tile and grows a thorn wall. It copies its settings from
 * the creating tile effect and schedules its own removal when a time frame is set. After the
 * activation delay it grows the vines through a MeshMorpher. Removal retracts the vines and waits
 * for the animation to finish. It then frees the tile, restores the target's teleport, and
 * destroys the network object on the owner or offline.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Tiles;

public class WallOfThorns : AreaEffectHandler
{
    [Header("Wall Of Thorns")]
    public MeshMorpher m_meshMorpher;

    #region Event Methods
    /// <summary>
    /// Fields are copied from the creator here and base.Initialize is not called. A missing creator
    /// or tile logs an error and starts destruction instead.
    /// </summary>
    public override void Initialize(Tile_AreaEffect creator, Tile affectedTile) {
        if (creator == null || affectedTile == null) {
            Debug.LogError(string.Format("Initialization error! Creator: {0}, Tile: {1}.", creator, affectedTile));
            ManualDestroy();
            return;
        }

        m_affectedTile = affectedTile;
        m_affectedTile.SetEffectOccupied(true, this);

        m_behaviour = creator.m_effectBehaviour;
        m_timeFrame = creator.m_timeFrame;
        m_dmgInflict = creator.m_dmgInflict;
        m_blockTeleport = creator.m_blockTeleport;

        if(m_affectedTile.IsElevatorTile) {
            // Parenting to an elevator tile makes the wall move with that tile.
            transform.SetParent(m_affectedTile.transform);
        }

        // A time frame of zero or less schedules no automatic removal.
        if (m_timeFrame > 0) {
            m_destroyCoroutine = StartCoroutine(DestroyAfterTime(m_timeFrame));
        }

        StartCoroutine(SetEffectActive(creator, true));
    }
    #endregion

    #region Effect Setting Methods
    protected override IEnumerator SetEffectActive(Tile_AreaEffect creator, bool enable) {
        // The cast sound is local and plays at the creator. The up and down sounds go through
        // PlaySoundAtPoint at the wall.
        SoundManager.Instance.PlayLocalSoundAtPoint("wall_of_thorns_cast", 1.0f, creator.transform.position);

        yield return new WaitForSeconds(creator.m_effectActivationDelay);

        if (m_meshMorpher == null) {
            Debug.LogError("No mesh morpher attached to object!", gameObject);
            yield break;
        }

        m_meshMorpher.SetVinesActive(enable);
        SoundManager.Instance.PlaySoundAtPoint((enable ? "wall_of_thorns_up" : "wall_of_thorns_down"), transform.position);
    }
    #endregion

    #region Destruction
    protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate = false) {
        yield return new WaitForSeconds(waitTime);

        // Without a morpher there is nothing to retract, so the tile is freed and the retract step
        // is skipped.
        if (m_meshMorpher == null) {
            m_affectedTile.SetEffectOccupied(false, this);
            immediate = true;
        }

        // The loop body runs at most once, because it sets immediate to true at its end. It stays
        // in the frame loop until the retract animation ends.
        while (!immediate) {
            m_meshMorpher.SetVinesActive(false);
            SoundManager.Instance.PlaySoundAtPoint("wall_of_thorns_down", transform.position);

            while (m_meshMorpher.IsAnimating) {
                yield return null;
            }

            m_affectedTile.SetEffectOccupied(false, this);
            immediate = true;
        }

        if (m_target != null) {
            m_target.SetTeleportActive(true);
        }

        if (!NetworkUtils.ConnectedToGame || photonView.isMine) {
            NetworkUtils.DestroyObject(photonView);
        }
    }
    #endregion
}
