using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using UnityEngine;
using Random = System.Random;

namespace Assets.Scripts.Spells
{
    /// <summary>
    /// Spell the wielder can use that does timed damage to all wielders if they are on a tile with the set spell
    /// </summary>
    public class SoilSpikes : AreaEffectHandler
    {
        [Header("Soil Spikes")]
        [SerializeField]
        private Spike[] m_spikes;

        /// <summary>
        /// False until the arming delay has passed; while false, entering targets are ignored.
        /// </summary>
        private bool m_armed;

        public override void OnPause(bool pause)
        {
            IsPaused = pause;
            SetEmitterState(pause ? EmitterState.Pause : EmitterState.Play, m_effectObject, false);

            // Before arming, only the incoming sound plays, so audio is paused together with the
            // particle emitters only in that phase.
            if (!m_armed && m_aoeAudioSource != null)
            {
                if (pause)
                    m_aoeAudioSource.Pause();
                else
                    m_aoeAudioSource.UnPause();
            }
        }

        #region Initialization

        /// <summary>
        /// Initializes this AOE Effect
        /// </summary>
        /// <param name="creator">Tile_Spell creator object</param>
        /// <param name="affectedTile">The tile that was forced to become an effected tile</param>
        public override void Initialize(Tile_AreaEffect creator, Tile affectedTile)
        {
            if (creator == null || affectedTile == null)
            {
                ManualDestroy();
                return;
            }

            Spell = creator;
            HasDeployed = false;

            m_spikes = m_effectObject != null ? m_effectObject.GetComponentsInChildren<Spike>() : gameObject.GetComponentsInChildren<Spike>();
            m_affectedTile = affectedTile;
            m_blockTeleport = creator.m_blockTeleport;

            m_affectedTile.SetEffectOccupied(true, this);

            m_behaviour = creator.m_effectBehaviour;
            m_dmgType = creator.m_dmgType;
            m_timeFrame = creator.m_timeFrame;

            m_startDmg = creator.m_dmgInflict;
            m_dmgInflict = m_startDmg;
            m_maxDmgInflict = creator.m_maxDamageInflict;

            if (m_affectedTile.IsElevatorTile)
                transform.SetParent(m_affectedTile.transform);

            // With a delay, ArmTrap calls OnTargetEnter once armed; with no delay, the trap is
            // armed now and checks for an occupant right away.
            if (creator.m_effectActivationDelay > 0)
                StartArmTrap(creator.m_effectActivationDelay);
            else
            {
                m_armed = true;
                OnTargetEnter();
            }
        }
        #endregion

        private void DealDamage()
        {
            // Zero damage returns before the ownership check, so nothing is applied on any client.
            if (m_dmgInflict == 0)
                return;

            //Only apply if we're the network owner of this summoned
            if (NetworkUtils.ConnectedToGame && (!m_targetView?.owner?.isLocal ?? true))
                return;

            if (m_target != null)
            {
                if (m_target.TakeDamage(m_dmgType, m_dmgInflict, Vector3.up))
                    m_dmgDealt += m_dmgInflict;
            }
            else if (m_targetView != null)
            {
                if (m_targetView.CompareTag("Player"))
                    m_targetView.GetComponent<Dummy>().OnHit(m_dmgInflict);
                else if (m_targetView.CompareTag("Destructable"))
                {
                    Summoned summon = m_targetView.GetComponent<Summoned>();
                    if (summon != null)
                        summon.m_turret.OnHit(m_dmgInflict);
                    else
                        m_targetView.SendMessage("OnHit", m_dmgInflict, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>
        /// Sets the trap to activate or deactivate, this will all of the spikes to pop up or recede back into the ground
        /// </summary>
        /// <param name="enable">If we're enabling or disabling the trap</param>
        private void SetSpikesActive(bool enable)
        {
            if (m_spikes == null || m_spikes.Length == 0)
                return;

            PlaySound("soil_spikes_" + (enable ? "up" : "down"));

            foreach (Spike spike in m_spikes)
                spike.ActivateSpike(enable);
        }

        /// <summary>
        /// Called when a target enters the area effect
        /// </summary>
        public override void OnTargetEnter()
        {
            if (m_affectedTile == null || !m_affectedTile.IsOccupied)
                return;

            //If we've already deployed and someone walks in the area, they get damaged instantly
            if (HasDeployed)
            {
                ManualDeactivation();
                return;
            }

            //Will be false if we just spawned on the target
            if (m_armed)
                SetTarget();
            else
                return;

            //This wont return if we're attached to the tile
            StartCoroutine(Deploy());
        }

        /// <summary>
        /// Called when a target leaves the area
        /// </summary>
        public override void OnTargetLeft()
        {
            //Set target to able to teleport
            SetTeleportActive(true);
            if (m_target != null)
            {
                m_target.SetTeleportActive(true);
                m_target = null;
            }
            if (m_targetView != null)
            {
                m_targetView = null;
            }

            //Reset damage
            m_dmgInflict = m_startDmg;
        }

        #region Deploy

        /// <summary>
        /// Starts the arming traps process when we're at the target
        /// </summary>
        /// <param name="armTime"></param>
        private void StartArmTrap(float armTime)
        {
            PlaySound("soil_spikes_incoming");
            StartCoroutine(ArmTrap(armTime));
        }

        /// <summary>
        /// Countdown until the trap spikes pop out of the ground, damaging the target and setting off a countdown until destruction of the trap.
        /// </summary>
        /// <param name="armTime">How long until we deploy the spikes and damage target</param>
        /// <returns>Waits x seconds</returns>
        private IEnumerator ArmTrap(float armTime)
        {
            yield return new CustomWaitForSeconds(armTime);
            m_armed = true;

            if (m_affectedTile.IsOccupied)
                OnTargetEnter();
        }

        private IEnumerator Deploy()
        {
            while (IsPaused)
                yield return null;

            //Add a small delay, giving the target time to maybe do something at the last second
            SetTeleportActive(false);
            // Waits until the wielder is within 1 unit of the trap centre; a null target skips the
            // wait.
            while (m_target != null && Vector3.Distance(m_target.transform.position, transform.position) > 1f)
                yield return null;

            // With no view found yet, SetTarget is retried once after 0.5s; a known target gets
            // only a 0.1s grace.
            if (m_targetView == null)
            {
                //Maybe they'll be on another tile
                yield return new CustomWaitForSeconds(0.5f);
                SetTarget();
            }else
                yield return new CustomWaitForSeconds(0.1f);

            // Set before damage so anyone entering while the spikes are up goes through
            // ManualDeactivation rather than another deploy.
            HasDeployed = true;
            DealDamage();
            SetSpikesActive(true);

            // The spikes stay up for the length of the current clip; with no audio source they
            // retract at once.
            if (m_aoeAudioSource != null)
                yield return new CustomWaitForSeconds(m_aoeAudioSource.clip.length);

            SetSpikesActive(false);
            SetTeleportActive(true);

            yield return new CustomWaitForSeconds(0.1f);

            ManualDestroy();
        }
        #endregion

        protected override void SetTeleportActive(bool enable)
        {
            if (enable)
            {
                //Dont allow them to teleport if countdown is active or a prison petrified wielder is on the tile
                if (CountdownHandler.Instance.IsCountdownActive || m_affectedTile.m_activeEffectHandlers.Exists(x => x.Spell.Type == Assets.Scripts.Enums.Spell.Spell_PetrifyingPrison))
                    return;
            }
            base.SetTeleportActive(enable);
        }

        /// <summary>
        /// Destroy this area effect handler and all the spikes (used for allowing the aoe to play when match ends)
        /// </summary>
        public override void ManualDestroy()
        {
            // ManualDestroy and ManualDeactivation differ only in the second flag passed to
            // LatentDestroyHandler.
            LatentDestroyHandler(0, false, true);
        }

        public override void ManualDeactivation()
        {
            LatentDestroyHandler(0, true, true);
        }

        
        /// <summary>
        /// Destroys this area effect after customized amount of time
        /// </summary>
        /// <param name="waitTime">How long we wait until destroying this gameobject</param>
        /// <returns>Waits for seconds</returns>
        protected override IEnumerator DestroyAfterTime(float waitTime, bool immediate)
        {
            if (waitTime > 0f)
                yield return new CustomWaitForSeconds(waitTime);

            // Teleport is restored before the tile is freed, so the occupant is not left blocked.
            SetTeleportActive(true);

            // Damage is credited to the spell once, at teardown; the int cast drops fractions,
            // e.g. 7.8 becomes 7.
            if (m_dmgDealt > 0 && Spell != null)
                Spell.AddTotalDamage((int)m_dmgDealt);

            m_affectedTile.SetEffectOccupied(false, this);
            // The visuals are hidden at once, even if the sound is still playing below.
            m_effectObject.SetActive(false);

            if(!immediate)
            {
                // When not immediate, destruction waits for the sound to finish so it is not cut
                // off.
                while (m_aoeAudioSource.isPlaying)
                    yield return null;
            }

            DestroyAreaEffect();
        }
    }
}
