/*
 * Base for spells aimed at tiles. It keeps a highlight effect on the chosen tile, detaching it
 * while shown and reparenting and hiding it when the spell changes. For elevator tiles, Update
 * moves the highlight with the tile every frame. SpellPress checks CanCast and energy, restarts
 * PrepareFire and calls OnPress; here the press, hold and release hooks are empty. ChangeClip sets
 * a teleport sound on every client.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Spells
{
    //All spells that use tiles inherit from this class
    //e.g. Teleports to a tile or spells with an AOE that are placed on tiles
    public abstract class SpellBase_Tile : SpellBase, ITileSpell
    {
        [Header("Tile Spell")]
        [SerializeField]
        private GameObject m_tileHighlightEffect;
        [SerializeField]
        private bool m_highlightLookAtPlayer;

        [Header("Sfx")]
        [SerializeField]
        protected AudioClip[] m_teleportSfxClips;

        protected Tile m_newTile;

        /// <summary>
        /// Set only for elevator tiles, so Update follows the tile as it moves.
        /// </summary>
        private Tile m_movingTile;

        #region Unity

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_tileHighlightEffect != null)
            {
                Destroy(m_tileHighlightEffect);
            }
        }

        private void Update()
        {
            if (m_movingTile != null)
            {
                SetHighlightEffectPosition(m_movingTile.transform.position);
            }
        }

        #endregion

        #region Spell

        public void GetHighlightTile(Tile tile)
        {
            // Does nothing when there is no highlight effect to move.
            if (m_tileHighlightEffect == null || gameObject == null)
            {
                return;
            }

            if (tile == null)
            {
                m_movingTile = null;
                m_tileHighlightEffect.SetActive(false);
                return;
            }

            if (tile.IsElevatorTile)
            {
                m_movingTile = tile;
            }
            else
            {
                m_movingTile = null;
                SetHighlightEffectPosition(tile.transform.position);
            }

            // Detached so the highlight keeps its world position as the spell's transform moves.
            m_tileHighlightEffect.transform.parent = null;
            m_tileHighlightEffect.SetActive(true);
        }

        private void SetHighlightEffectPosition(Vector3 position)
        {
            if (m_tileHighlightEffect == null)
            {
                return;
            }

            m_tileHighlightEffect.transform.position = position;

            if (m_highlightLookAtPlayer)
            {
                // Uses the camera pivot at the highlight's own height, so the highlight turns only
                // around the vertical axis.
                Vector3 dir = m_player.CameraPivotTransform.position;
                dir.y = m_tileHighlightEffect.transform.position.y;
                m_tileHighlightEffect.transform.LookAt(dir);
            }
        }

        #endregion

        #region Overrides

        public override void OnSpellSelect()
        {
            base.OnSpellSelect();
            // Tile availability is refreshed both when the spell is selected and when it is
            // changed.
            PunSingleton<TileManager>.Instance?.UpdateTileAvailability();
        }
        
        public override void OnSpellChange()
        {
            if (m_tileHighlightEffect != null)
            {
                // Reparenting under the spell brings the detached highlight back with it while
                // hidden.
                m_tileHighlightEffect.transform.parent = transform;

                m_tileHighlightEffect.SetActive(false);
            }

            PunSingleton<TileManager>.Instance?.UpdateTileAvailability();
        }

        public override void SpellPress()
        {
            if (!CanCast() || Wand.OutOfEnergy(GetCastCost(), m_costType)) return;

            m_casting = true;

            // Stopping by name first keeps one PrepareFire coroutine running.
            StopCoroutine("PrepareFire");
            StartCoroutine("PrepareFire");
            GameControl.Instance.Platform.TriggerHaptics(m_spellPressHaptics, true);

            OnPress();
        }

        protected override void OnPress()
        {
        }

        protected override void OnHold()
        {
        }

        protected override void OnRelease(bool forceRelease = false)
        {
        }

        public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
        {
            m_casting = false;
            SetHoldEffectActive(false);
            m_newTile = null;
        }

        public override bool CanCast()
        {
            return !m_casting && Wand.Wielder.HighlightedTile != null;
        }

        protected void ChangeClip(int clipIndex)
        {
            // Ignores a missing clip list or an index past its end.
            if (m_teleportSfxClips == null || clipIndex >= m_teleportSfxClips.Length) return;

            if (NetworkUtils.ConnectedToGame)
            {
                // Sent to all clients without buffering.
                photonView.RPC("PunChangeClip", PhotonTargets.All, new object[] { clipIndex });
            }
            else
            {
                PunChangeClip(clipIndex);
            }
        }

        [PunRPC]
        protected void PunChangeClip(int clipIndex)
        {
            m_initAudioSource.clip = m_teleportSfxClips[clipIndex];
        }

        #endregion
    }
}
