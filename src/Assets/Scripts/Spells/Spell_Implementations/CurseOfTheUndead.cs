/*
 * Turns an area effect on a tile into a one-shot trap. Initialize arms it and checks the tile at
 * once, and OnTargetEnter, while armed, captures the occupant and starts DeployTrap. DeployTrap
 * blocks teleporting until the target reaches the trap, then applies the curse, stops the visuals,
 * spawns an explosion prefab and, if a wielder was caught, rides along on it for the time frame.
 * DestroyAfterTime then lifts the curse, restores teleporting, reports damage and fades the audio
 * before removal.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Controllers;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Spells
{
    public class CurseOfTheUndead : AreaEffectHandler
    {
        #region Inspector Parameters

        /// <summary>
        /// Hidden when the trap goes off; left alone if unassigned.
        /// </summary>
        [SerializeField]
        private GameObject m_disableOnImpact;

        #endregion

        #region Vars

        /// <summary>
        /// Gates OnTargetEnter: while false, an occupied tile starts nothing.
        /// </summary>
        private bool m_armed;

        #endregion

        #region Events

        /// <summary>
        /// Unlike the base, pausing neither drops nor reselects the target, so a running DeployTrap
        /// keeps its target.
        /// </summary>
        public override void OnPause(bool pause)
        {
            // Check if we are currently paused or not
            IsPaused = pause;


            // Update the emitters based on how we wish to handle the pause event
            SetEmitterState(pause ? EmitterState.Pause : EmitterState.Play, m_effectObject, true);
            // Refetch is forced because Emitters is one shared array: without it, this call would
            // reuse the effect object's emitters instead of the ones under the audio source.
            SetEmitterState(pause ? EmitterState.Pause : EmitterState.Play, m_aoeAudioSource.gameObject, true);
        }

        #endregion

        // Initialize our effect for a tile
        public override void Initialize(Tile_AreaEffect creator, Tile affectedTile)
        {
            if (creator == null || affectedTile == null)
            {
                ManualDestroy(); return;
            }

            Spell = creator;
            // Stays false until DeployTrap has applied its effect.
            HasDeployed = false;

            m_affectedTile = affectedTile;
            m_blockTeleport = creator.m_blockTeleport;

            m_affectedTile.SetEffectOccupied(true, this);

            // Grab values from our creator
            m_behaviour = creator.m_effectBehaviour;
            m_dmgType = creator.m_dmgType;
            m_timeFrame = creator.m_timeFrame;
            m_startDmg = creator.m_dmgInflict;
            m_dmgInflict = m_startDmg;
            m_maxDmgInflict = creator.m_maxDamageInflict;

            if (m_affectedTile.IsElevatorTile)
                transform.SetParent(m_affectedTile.transform);

            // Some state handling
            m_armed = true;

            // No timed destroy or SetEffectActive is scheduled here; lifetime starts when the trap
            // fires, and an already occupied tile fires it straight away.
            OnTargetEnter();
        }

        #region Curse Functionality

        /// <summary>
        /// In a networked game only the client owning the target's view proceeds; the != true test
        /// also returns when the view or its owner is null. A wielder is cursed, not damaged.
        /// Another occupant gets OnHit(100) if tagged Player and shortens m_timeFrame to 0.5.
        /// </summary>
        private void DealDamage()
        {
            if (NetworkUtils.ConnectedToGame &&
                m_targetView?.owner?.isLocal != true)
            {
                return;
            }

            if (m_target != null)
            {
                m_target.IsCurseActive = true;
            }
            else if (m_targetView != null)
            {
                // Check if our target was a player (tron)
                if (m_targetView.CompareTag("Player"))
                {
                    m_targetView.GetComponent<Player.Dummy>().OnHit(100.0f);
                }
                m_timeFrame = 0.5f;
            }
            else
            {
                m_timeFrame = 0.5f;
            }
        }
        #endregion

        #region Trap functionality
        /// <summary>
        /// Each armed call reselects the occupant and starts another DeployTrap, then clears this
        /// handler's occupancy on the tile before the trap has fired.
        /// </summary>
        public override void OnTargetEnter()
        {
            // Check if we are a still alive or occupied
            if (m_affectedTile == null ||
                !m_affectedTile.IsOccupied)
            {
                return;
            }

            if (m_armed)
            {
                SetTarget();
            }
            else
            {
                return;
            }

            StartCoroutine(DeployTrap());

            m_affectedTile.SetEffectOccupied(false, this);
        }
        /// <summary>
        /// Teleporting is restored first through the guarded override, then on the wielder itself;
        /// the base damage-over-time flag and hit sound are left alone.
        /// </summary>
        public override void OnTargetLeft()
        {
            SetTeleportActive(true);
            // Unset our previous target
            if (m_target != null)
            {
                m_target.SetTeleportActive(true);
                m_target = null;
            }

            if (m_targetView != null)
            {
                m_targetView = null;
            }

            m_dmgInflict = m_startDmg;
        }

        /// <summary>
        /// Teleporting stays blocked while this polls each frame until the wielder is within 1
        /// unit, or not at all without a wielder. With no view captured it waits 0.5 s and rereads
        /// the occupant; otherwise 0.1 s.
        /// </summary>
        private IEnumerator DeployTrap()
        {
            // Disable teleportation
            SetTeleportActive(false);

            // Wait until the target reaches the trap
            while (m_target != null &&
                   Vector3.Distance(m_target.transform.position, transform.position) > 1.0f)
            {
                yield return null;
            }

            if (m_targetView == null)
            {
                yield return new CustomWaitForSeconds(0.5f);
                SetTarget();
            }
            else
            {
                yield return new CustomWaitForSeconds(0.1f);
            }

            // Re-activate teleportation
            SetTeleportActive(true);

            // Deal damage
            DealDamage();

            HasDeployed = true;
            SetEmitterState(EmitterState.Stop, m_effectObject, true);

            if (m_disableOnImpact != null)
                m_disableOnImpact.SetActive(false);

            // Spawn trigger effects
            SpawnEffect("Explosion", m_affectedTile.transform.position);

            // Without a wielder nothing carries the curse, so removal follows in 0.1 s. Otherwise
            // the effect sits at the wielder's origin and lasts m_timeFrame, e.g. 8 keeps the
            // curse on for 8 s.
            if (m_target == null)
            {
                LatentDestroyHandler(0.1f, false);
            }
            else
            {
                transform.SetParent(m_target.transform);
                transform.localPosition = Vector3.zero;

                // Keep the curse alive for our time frame
                LatentDestroyHandler(m_timeFrame, false);

                if (m_aoeAudioSource != null)
                    m_aoeAudioSource.gameObject.SetActive(true);
            }
        }

        #endregion

        /// <summary>
        /// Only enabling is filtered: during a countdown, or while any handler on the tile is a
        /// Petrifying Prison, teleporting stays off.
        /// </summary>
        protected override void SetTeleportActive(bool enable)
        {
            if (enable == true)
            {
                if (CountdownHandler.Instance.IsCountdownActive ||
                    m_affectedTile.m_activeEffectHandlers.Exists(x => x.Spell.Type == Assets.Scripts.Enums.Spell.Spell_PetrifyingPrison))
                {
                    return;
                }
            }

            base.SetTeleportActive(enable);
        }

        #region Enumerators
        /// <summary>
        /// Stopping every coroutine also ends a running DeployTrap, so it cannot fire once
        /// destruction begins.
        /// </summary>
        public override void ManualDestroy()
        {
            LatentDestroyHandler(0.0f, false, true);
        }
        /// <summary>
        /// Same as ManualDestroy, but immediate skips the audio fade.
        /// </summary>
        public override void ManualDeactivation()
        {
            LatentDestroyHandler(0.0f, true, true);
        }

        // Destroy the area of effect after our desired time
        protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate)
        {
            // Stopped before the wait, so the loop is silent during waitTime and is not faded as
            // in the base.
            if (m_aoeAudioLoop != null)
            {
                m_aoeAudioLoop.Stop();
            }

            yield return new CustomWaitForSeconds(waitTime);

            // Re-activate the teleportation status
            SetTeleportActive(true);

            // Lift the curse from the target
            if (m_target != null)
            {
                m_target.IsCurseActive = false;
            }

            // If there are any damage to report, report them right before destroying the AoE
            if (m_dmgDealt > 0 && Spell != null)
            {
                Spell.AddTotalDamage((int)m_dmgDealt);
            }

            if (m_affectedTile != null)
                m_affectedTile.SetEffectOccupied(false, this);

            if (!immediate && m_aoeAudioSource != null)
            {
                // Fades over about one second: currentTime gains deltaTime per frame, so at 60 fps
                // a 0.5 volume drops about 0.008 a frame. No extra half-second wait follows,
                // unlike the base.
                float currentTime = 0, 
                      startVolume = m_aoeAudioSource.volume;

                SetEmitterState(EmitterState.Stop, m_aoeAudioSource.gameObject, true);
                while (m_aoeAudioSource != null && currentTime < 1.0f)
                {
                    currentTime += Time.deltaTime;
                    m_aoeAudioSource.volume = Mathf.Lerp(startVolume, 0, currentTime);

                    yield return null;
                }
            }

            DestroyAreaEffect();
        }
        #endregion
        /// <summary>
        /// The prefab name is the spell type without its Spell_ prefix, an underscore, then
        /// endLine: Spell_Example with Explosion gives Example_Explosion. It spawns on the wielder
        /// when one is held, else at position.
        /// </summary>
        protected void SpawnEffect(string endLine, Vector3 position)
        {
            NetworkUtils.Instantiate(string.Format("{0}_{1}", Spell.Type.ToString().Replace("Spell_", string.Empty), endLine),
                                     m_target != null ?
                                        m_target.transform.position :
                                        position,
                                     Quaternion.identity);
        }
    }
}
