/*
 * Drives a player body that is either a local dummy or a networked twin spawned over Photon,
 * copying a wielder's look and movement. A network spawn reads three view IDs from the
 * instantiation data, marks the object as a duplicate, occupies its tile and joins the spell's
 * duplicate list. Start then applies the owner's outfit, mask, wand and material, and Update moves
 * duplicates each frame unless paused. A hit on a duplicate destroys it over the network, while a
 * hit on a non-duplicate plays an animation trigger, flashes a red rim and plays a sound.
 */
using System;
using Assets.Scripts.Controllers;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Network;
using Assets.Scripts.Powerups;
using Assets.Scripts.Rounds;
using Assets.Scripts.Sound;
using Assets.Scripts.Spells.Defense;
using Assets.Scripts.Tiles;
using Assets.Scripts.Utils;
using Assets.Scripts.Vanity;
using Assets.Scripts.Wand;
using Photon;
using RootMotion.FinalIK;
using UnityEngine;
using Wand = Assets.Scripts.Wand;

namespace Assets.Scripts.Player {

    /// <summary>
    /// Ensures a DummyResources component is present for the lazy DummyResources property, which
    /// every outfit and mask swap goes through.
    /// </summary>
    [RequireComponent(typeof (DummyResources))]
    public class Dummy : PunBehaviour, IDestructableObject, IPauseObject {

        /// <summary>
        /// Its Owner supplies the appearance, the movement source and the player index used for the
        /// render layer.
        /// </summary>
        public Wielder m_wielder;
        /// <summary>
        /// Set by UpdateTarget: another wielder when more than one exists, otherwise the own
        /// wielder.
        /// </summary>
        public Wielder m_target;

        [SerializeField] private DummyHitSfxHandler m_sfxHandler;

        [Header("Materials")]
        [SerializeField] private Material[] m_wandOriginalMats;
        [SerializeField] private Material[] m_wandHighlightMats;

        [SerializeField] private Renderer m_wandRenderer;

        private DummyMovement m_movement;
        SkinnedMeshRenderer m_renderer;

        private DummyResources m_resources;
        private Spell_DevilsTwins m_spell;
        /// <summary>
        /// These four fields are filled by FetchReferences from the owner's player properties, and
        /// SetMaterial reads them to pick outfit and mask materials.
        /// </summary>
        private MaskMeshType m_maskMeshType;
        private MaskType m_maskType;
        private CharacterType m_characterType;
        private OutfitType m_outfitType;

        /// <summary>
        /// Raised with this instance each time the component is enabled.
        /// </summary>
        public static event Action<UnityEngine.MonoBehaviour> DestructableSpawned;

        #region Properties
        public bool IsPaused { get; set; }
        /// <summary>
        /// Set to true only in OnPhotonInstantiate; it switches how Update, the hit handlers and
        /// the match reset behave.
        /// </summary>
        public bool IsDuplicate { get; set; }
        public Vector3 HeadRotationVelocity { get; private set; }
        public Vector3 BodyRotationVelocity { get; private set; }
        public Transform WandTransform { get; private set; }
        public WandController Wand { get; set; }
        public Tile ConnectedTile { get; private set; }

        /// <summary>
        /// Caches the first lookup; Unity's null check fetches the component again if the cached
        /// one was destroyed.
        /// </summary>
        public DummyMovement Movement {
            get {
                if (m_movement == null)
                    m_movement = GetComponent<DummyMovement>();
                return m_movement;
            }
        }

        SkinnedMeshRenderer Renderer {
            get {
                if (m_renderer == null) {
                    // The true argument makes the search include inactive children.
                    m_renderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
                }
                return m_renderer;
            }
        }

        private DummyResources DummyResources {
            get {
                if (m_resources == null)
                    m_resources = GetComponent<DummyResources>();
                return m_resources;
            }
        }

        #endregion

        #region Setup
        /// <summary>
        /// Expects instantiationData to hold three ints in this order: the view IDs of the wielder,
        /// the tile and the spell. A missing wielder or tile view leaves its reference null through
        /// the null-conditional.
        /// </summary>
        public override void OnPhotonInstantiate(PhotonMessageInfo info) {
            IsDuplicate = true;
            m_wielder = PhotonView.Find((int) photonView.instantiationData[0])?.GetComponent<Wielder>();
            var tile = PhotonView.Find((int) photonView.instantiationData[1])?.GetComponent<Tile>();

            SetConnectedTile(tile);
            if (ConnectedTile != null) {
                // Marks the tile as held by this twin's own view; OnDestroy releases it.
                PunSingleton<TileManager>.Instance?.OccupyTile(ConnectedTile, true, photonView);
                if (ConnectedTile.IsElevatorTile) {
                    transform.SetParent(ConnectedTile.transform);
                    transform.localPosition = Vector3.zero;
                }
            }

            m_spell = PhotonView.Find((int) photonView.instantiationData[2]).GetComponent<Spell_DevilsTwins>();
            // Without the spell, setup stops here, so no registration, sound, highlight or target
            // selection happens.
            if (m_spell == null)
                return;

            m_spell.m_duplicates.Add(this);

            PunSingleton<SoundManager>.Instance.PlayLocalSoundAtPoint("devils_twins_cast", 1, transform.position);

            var localSpec = PlayerManager.Instance.LocalSpectator;
            // With no local spectator, the null-conditional yields null, which differs from
            // FirstPerson, so HighlightAll still runs.
            if (localSpec?.m_cameraMode != CameraModes.FirstPerson)
                PlayerManager.Instance.HighlightAll();

            UpdateTarget();
        }

        private void OnEnable() {
            // Every subscription here has a matching removal in OnDisable, so a disabled dummy
            // stops getting pause and reset callbacks.
            PauseController.OnMatchPaused += OnPause;

            DestructableSpawned?.Invoke(this);

            // If SceneControl does not exist yet at enable time, this dummy never subscribes to
            // match resets.
            if (SceneControl.Instance != null)
                SceneControl.Instance.OnMatchReset += ResetDummy;
        }

        private void OnDisable() {
            PauseController.OnMatchPaused -= OnPause;

            if (SceneControl.Instance != null)
                SceneControl.Instance.OnMatchReset -= ResetDummy;
        }

        private void OnDestroy() {
            if (ConnectedTile != null)
                PunSingleton<TileManager>.Instance?.OccupyTile(ConnectedTile, false);
        }

        public void OnPause(bool pause) {
            IsPaused = pause;
        }

        /// <summary>
        /// In the workshop or main menu, the dummy strips its network view, its first child capsule
        /// collider and this script, which leaves only the visuals.
        /// </summary>
        public void Start() {
            if (GameControl.InWorkshop || GameControl.InMainMenu) {
                Destroy(GetComponent<PhotonView>());
                Destroy(GetComponentInChildren<CapsuleCollider>());
                Destroy(this);
                return;
            }

            // Without a wielder, no appearance or movement is set up.
            if (m_wielder == null)
                return;

            // Non-duplicates move to their player's render layer, and duplicates get a red
            // highlight when a local spectator exists.
            if (!IsDuplicate)
                UpdateObjectLayer();
            else if (PlayerManager.Instance?.LocalSpectator != null)
                SetMaterial(DummyMaterialType.Highlight, Color.red);

            SetCorrectApperence(m_wielder.Owner);
            Movement.MovementStart(m_wielder.Owner);
        }

        private void Update() {
            if (!IsDuplicate)
                return;

            if (IsPaused)
                return;

            // Follows the wielder's movement every unpaused frame.
            Movement.UpdateTwinMovement(m_wielder);
        }

        private void SetCorrectApperence(PhotonPlayer owner) {
            // Must run first because the mask switch and SetMaterial below read the cached type
            // fields.
            FetchReferences(owner);

            // A "P0" value of 4 selects the LeftEquip child; any other value selects RightEquip.
            var playerWand = (int) PlayerProperty.GetPlayerProperty("P0", owner) == 4 ? "LeftEquip" : "RightEquip";
            var localTf = transform.RetrieveChild(playerWand);
            // A wand is spawned only outside the lobby and only when the equip child exists.
            if (PunSingleton<LobbyManager>.Instance == null && localTf != null)
                WandTransform = SpawnWandMesh((WandType) PlayerProperty.GetPlayerProperty("C4", owner), localTf, playerWand.Equals("LeftEquip"));

            if (m_characterType != CharacterType.Inquisitor)
                DummyResources.SwitchMask((MaskMeshType) PlayerProperty.GetPlayerProperty("C2", owner));

            // The local owner's own twin gets a cyan rim. Otherwise a true "G2" property gives the
            // armor-colored rim, and anything else gets the default material.
            if (IsDuplicate && owner.isLocal)
                SetMaterial(DummyMaterialType.Rim, Color.cyan);
            else if ((bool) PlayerProperty.GetPlayerProperty("G2", owner))
                SetMaterial(DummyMaterialType.Rim, Colors.ArmorActive);
            else
                SetMaterial(DummyMaterialType.Default);
        }

        private void FetchReferences(PhotonPlayer owner) {
            m_maskMeshType = (MaskMeshType) PlayerProperty.GetPlayerProperty("C2", owner);
            m_maskType = (MaskType) PlayerProperty.GetPlayerProperty("C3", owner);
            m_characterType = (CharacterType) PlayerProperty.GetPlayerProperty("C0", owner);
            m_outfitType = (OutfitType) PlayerProperty.GetPlayerProperty("C1", owner);
        }

        private Transform SpawnWandMesh(WandType wand, Transform wandParent, bool leftHand) {
            // Loads the prefab at "Wands/" plus the enum name and returns null when the
            // instantiated object is not a GameObject.
            var wandMesh = Instantiate(Resources.Load($"Wands/{wand.ToString()}")) as GameObject;
            if (wandMesh == null)
                return null;

            wandMesh.transform.SetParent(wandParent);
            wandMesh.transform.localPosition = Vector3.zero;
            // A right-hand wand is turned 180 degrees about Y, and every spawned wand is scaled to
            // 0.8.
            wandMesh.transform.localRotation = leftHand ? Quaternion.identity : Quaternion.Euler(new Vector3(0, 180, 0));
            wandMesh.transform.localScale = Vector3.one * 0.8f;

            return wandMesh.transform;
        }

        private void UpdateObjectLayer() {
            // The layer name is built from the wielder index, so index 2 gives "Player2".
            var layerIndex = LayerMask.NameToLayer($"Player{m_wielder.GetIndex()}");
            Renderer.gameObject.layer = layerIndex;

            // The child name is "wand_" plus the lower-cased wand enum name, and that child is
            // shown on the same layer as the body.
            var wandMesh = transform.RetrieveChild($"wand_{((WandType) PlayerProperty.GetPlayerProperty("C4", m_wielder.Owner)).ToString().ToLower()}");
            if (wandMesh != null) {
                wandMesh.gameObject.SetActive(true);
                wandMesh.gameObject.layer = layerIndex;
            }
        }

        private void UpdateTarget() {
            // With exactly one wielder, the target is the own wielder. With more, the loop keeps
            // the last non-null wielder that differs, so for wielders [A, B, C] and own B the
            // target is C. With none, the target is left unchanged.
            if (PlayerManager.Instance.WielderCount == 1) {
                m_target = m_wielder;
            } else if (PlayerManager.Instance.WielderCount > 1) {
                for (var i = 0; i < PlayerManager.Instance.WielderCount; i++) {
                    var wielder = PlayerManager.Instance.AllWielders[i];
                    if (wielder == null)
                        continue;

                    if (m_wielder != wielder)
                        m_target = wielder;
                }
            }
        }

        private System.Collections.IEnumerator ContinuousTargetUpdate() {
            // Retries target selection every 3 seconds and ends once a wielder other than the own
            // one is chosen.
            while (m_target == m_wielder) {
                yield return new CustomWaitForSeconds(3f);
                UpdateTarget();
            }
        }

        #endregion

        #region Animation
        private void ResetDummy() {
            // Duplicates pass -1, which skips the death effect and only destroys the networked
            // object; non-duplicates revive and reset their body pose.
            if (IsDuplicate)
                OnHit(-1f);
            else {
                SetDead(false);
                Movement.ResetPlayerBody();
            }
        }
        public void SetDead(bool dead) {
            Movement.SetDead(dead);
        }

        public void OnHit(string animation) {
            if (IsDuplicate) {
                LocalHitResponse();
                return;
            }

            // A dead non-duplicate ignores hits entirely.
            if (Movement.IsDead)
                return;

            LocalHitResponse();
            // Stopping before starting restarts the flash, so the 0.5 second restore timer counts
            // from the latest hit.
            StopCoroutine("FlashRed");
            StartCoroutine("FlashRed");

            Movement.Animator.SetTrigger(animation);

            if (m_sfxHandler != null)
                m_sfxHandler.PlaySound();
        }

        public void OnHit(float dmg) {
            if (gameObject == null || this == null)
                return;

            OnHit(DamageType.Once, dmg, Vector3.zero);
        }

        public void OnHit(DamageType dmgType, float dmg, Vector3 hitNormal) {
            // Only duplicates react to damage.
            if (gameObject == null || this == null || !IsDuplicate)
                return;

            // Positive damage spawns the death effect and leaves the spell's list; when no spell
            // was stored, it uses the first spell found in the scene. For example, dmg 10 gives
            // effect, removal and destroy, while dmg -1 only destroys.
            if (dmg > 0) {
                LocalHitResponse();
                NetworkUtils.Instantiate("DevilsTwinDead", transform.position, Quaternion.identity);
                if (m_spell != null)
                    m_spell.m_duplicates.Remove(this);
                else if (FindObjectOfType<Spell_DevilsTwins>() != null)
                    FindObjectOfType<Spell_DevilsTwins>().m_duplicates.Remove(this);
            }

            NetworkUtils.DestroyObject(photonView);
        }

        private System.Collections.IEnumerator FlashRed() {
            SetMaterial(DummyMaterialType.Rim, Color.red);
            yield return new WaitForSeconds(0.5f);
            // After the flash, the armor rim comes back if armor is active; otherwise the default
            // material returns.
            if (m_wielder != null && m_wielder.IsArmorActive)
                SetMaterial(DummyMaterialType.Rim, Colors.ArmorActive);
            else
                SetMaterial(DummyMaterialType.Default);
        }

        public void SetMaterial(DummyMaterialType matIndex) {
            SetMaterial(matIndex, Color.white);
        }

        /// <summary>
        /// Sets the dummy's outfit and mask material of the given type and applies the color to it
        /// </summary>
        /// <param name="matIndex">The material's type.</param>
        /// <param name="color">The color to apply.</param>
        public void SetMaterial(DummyMaterialType matIndex, Color color, bool blockFlash = false) {
            // Stopping the flash keeps its delayed restore from overwriting the material set here.
            if (blockFlash)
                StopCoroutine("FlashRed");

            // The outfit entry is picked by the cached outfit type, so FetchReferences must have
            // run before this point.
            var outfitObj = GameControl.Instance.Platform.GetOutfitObjects()[m_outfitType];

            switch (matIndex) {
            
                case DummyMaterialType.Default:
                    DummyResources.SetOutfit(m_wielder.Owner, outfitObj.DefaultMaterialName);
                    Renderer.material.color = color;

                    // The Inquisitor gets no mask, so only the outfit changes.
                    if (m_characterType == CharacterType.Inquisitor)
                        return;

                    Renderer mask;
                    DummyResources.SetMask(out mask, m_maskMeshType, GameControl.Instance.Platform.GetMaskObjects()[m_maskType].DefaultMaterialName);
                    if (mask != null)
                        mask.material.color = color;

                    break;
              
                case DummyMaterialType.Rim:
                    DummyResources.SetOutfit(m_wielder.Owner, outfitObj.RimMaterialName);
                    Renderer.material.SetColor("_RimColor", color);

                    if (m_characterType == CharacterType.Inquisitor)
                        return;

                    DummyResources.SetMask(out mask, m_maskMeshType, GameControl.Instance.Platform.GetMaskObjects()[m_maskType].RimMaterialName);
                    if (mask != null)
                        mask.material.SetColor("_RimColor", color);
                    break;
               
                case DummyMaterialType.Highlight:
                    DummyResources.SetOutfit(m_wielder.Owner, outfitObj.HighlightMaterialName);
                    // White, which the one-argument overload passes, becomes a red outline; the
                    // wand renderer gets the same outline color.
                    Renderer.material.SetColor("_OutlineColor", color == Color.white ? Color.red : color);

                    if (m_wandRenderer != null)
                        m_wandRenderer.material.SetColor("_OutlineColor", color == Color.white ? Color.red : color);

                    if (m_characterType == CharacterType.Inquisitor)
                        return;


                    DummyResources.SetMask(out mask, m_maskMeshType, GameControl.Instance.Platform.GetMaskObjects()[m_maskType].HighlightMaterialName);
                    if (mask != null)
                        mask.material.SetColor("_OutlineColor", color == Color.white ? Color.red : color);
                    break;
            }
        }

        public void SetMaterials(int matIndex, Color color, bool blockFlash = false) {
        }
        #endregion

        /// <summary>
        /// Always reparents the dummy to the tile, but occupies the tile only when asked and a
        /// wielder exists. Duplicates register their own view, and other dummies register the
        /// wielder's view.
        /// </summary>
        public void SetConnectedTile(Tile newTile, bool occupyTile = false) {
            ConnectedTile = newTile;
            SetRootPosition(newTile.transform);

            if (!occupyTile || m_wielder == null)
                return;
            if (IsDuplicate)
                PunSingleton<TileManager>.Instance?.OccupyTile(newTile, true, photonView);
            else
                PunSingleton<TileManager>.Instance?.OccupyTile(newTile, true, m_wielder.photonView);
        }

        private void SetRootPosition(Transform tileTf) {
            // Keeps the body's local offset across the reparent, then resets the IK solver so it
            // drops the pose from before the move.
            Vector3 headPos = Movement.Body.localPosition;
            transform.SetParent(tileTf);
            transform.localPosition = Vector3.zero;
            Movement.Body.localPosition = headPos;
            Movement.VrIk.solver.Reset();
        }

        private void LocalHitResponse() {
            // Does nothing when there is no local player or that player has no Aim.
            PlayerManager.Instance.LocalPlayer?.Aim?.HitResponse();
        }
    }

}
