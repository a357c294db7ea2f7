/*
 * Presents a loot cache that tumbles slowly while closed, opens on command and shows one rewarded
 * item at a time. Interaction from the required InteractableGameObject raises m_onClick. Update
 * eases the visible cache transform toward a spinning idle target while closed and toward a fixed
 * open target while open. AnimateInItem builds an item from a serialized prefab set or an asset
 * bundle, chosen by item type, and gives it its vanity material. AnimateOutItem removes it, and
 * both report back through completion callbacks. m_activeItem holds the single item currently on
 * show.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Assets.Scripts.Platform;
using Assets.Scripts.Vanity;
using Assets.Scripts.LootCaches;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Enums;
using Assets.Scripts.UI.LootCache;

namespace Assets.Scripts.InteractObjects
{
    /// <summary>
    /// Awake looks up Interactable through GetComponent, and it finds the InteractableGameObject
    /// this attribute guarantees.
    /// </summary>
    [RequireComponent(typeof(InteractableGameObject))]
    [RequireComponent(typeof(SphereCollider))]
    public class Cache : MonoBehaviour
    {

        /// <summary>
        /// Target rotation for the closed state; Awake randomizes it and Update keeps spinning it,
        /// so the cache tumbles.
        /// </summary>
        [SerializeField]
        private Transform m_idlePos = null;

        /// <summary>
        /// Fixed target rotation the cache eases toward while open.
        /// </summary>
        [SerializeField]
        private Transform m_openPos = null;

        /// <summary>
        /// The transform that is actually rotated, hidden and shown; it trails m_idlePos or
        /// m_openPos.
        /// </summary>
        [SerializeField]
        private Transform m_cachePos = null;

        /// <summary>
        /// Driven only through its "open" bool parameter.
        /// </summary>
        [SerializeField]
        private Animator m_animator = null;

        /// <summary>
        /// Used as the duration in seconds of the item's move and scale-in tweens, so larger values
        /// are slower.
        /// </summary>
        [SerializeField]
        private float m_itemAnimationSpeed = 1f;

        [SerializeField]
        private ParticleSystem m_cacheFx = null;

        [SerializeField]
        private ParticleSystem m_cacheFx2 = null;

        /// <summary>
        /// Handles whose interaction and look are locked while the cache is open and unlocked on
        /// close.
        /// </summary>
        [SerializeField]
        private InteractableGameObject[] m_mirrusHandles = null;

        [SerializeField]
        private UnityEngine.Events.UnityEvent m_onClick = null;

        [SerializeField]
        private UnityEngine.Events.UnityEvent m_onAnimationCompleted = null;

        /// <summary>
        /// Prefab sets that CreateItemMesh picks from by item kind; wands come from an asset bundle
        /// instead.
        /// </summary>
        [SerializeField]
        private DustContainerPrefabs m_dustContainers = null;

        [SerializeField]
        private MaskPrefabs m_masks = null;

        [SerializeField]
        private OutfitPrefabs m_outfits = null;
        
        [SerializeField]
        private WandPrefabs m_wands = null;

        private Interactable m_interactable;

        /// <summary>
        /// Degrees per second added on each axis of the idle target.
        /// </summary>
        private const float RotationSpeed = 20f;

        /// <summary>
        /// Set only by StartOpenAnimation and StartCloseAnimation; Update picks the target rotation
        /// from it.
        /// </summary>
        private bool m_isOpen;

        /// <summary>
        /// Item currently on show; AnimateInItem sets it and AnimateOutItem destroys it.
        /// </summary>
        private GameObject m_activeItem;

        private void Awake()
        {
            // Uses the int overload of Random.Range, so each axis gets a whole-degree angle from
            // -180 to 179 and each cache starts its tumble at a different orientation.
            m_idlePos.rotation = Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180));

            m_interactable = GetComponent<Interactable>();
            // Matched by the unsubscribe in OnDestroy.
            m_interactable.OnInteract += Interact;
        }

        private void OnDestroy()
        {
            m_interactable.OnInteract -= Interact;
        }

        private void Update()
        {
            if (m_isOpen)
            {
                // Slerp with a per-frame fraction gives exponential easing: at 60 fps the fraction
                // is about 0.033, so each frame closes about 3.3% of the remaining angle, and the
                // pose approaches the target without landing on it exactly.
                m_cachePos.rotation = Quaternion.Slerp(m_cachePos.rotation, m_openPos.rotation, Time.deltaTime * 2);
            }
            else
            {
                // Spins the idle target 20 degrees per second on each axis; the cache trails it at
                // half the easing rate used when open.
                m_idlePos.Rotate(Time.deltaTime * RotationSpeed, Time.deltaTime * RotationSpeed, Time.deltaTime * RotationSpeed);
                m_cachePos.rotation = Quaternion.Slerp(m_cachePos.rotation, m_idlePos.rotation, Time.deltaTime);
            }
        }

        private void Interact()
        {
            m_onClick.Invoke();
        }

        public void AnimationEvent()
        {
            m_onAnimationCompleted.Invoke();
        }

        public void StartOpenAnimation()
        {
            // Repeated calls while open are ignored, so the animator and the handle locks are set
            // only once.
            if (m_isOpen) return;

            m_isOpen = true;

            m_animator.SetBool("open", true);

            foreach (InteractableGameObject mirrus2Handle in m_mirrusHandles)
            {
                // LockInteraction and LockLook set only the flags, unlike the InteractionLocked
                // and LookLocked setters, so colliders, particle effects and look-exit callbacks
                // are left unchanged.
                mirrus2Handle.LockInteraction(true);
                mirrus2Handle.LockLook(true);
            }
        }

        public void StartCloseAnimation()
        {
            // There is no guard here, because calling it twice just sets the same states again; it
            // also clears any leftover particles.
            m_isOpen = false;
            m_animator.SetBool("open", false);

            ClearVFX();

            foreach (InteractableGameObject mirrus2Handle in m_mirrusHandles)
            {
                mirrus2Handle.LockInteraction(false);
                mirrus2Handle.LockLook(false);
            }
        }

        private void PlayVFX()
        {
            // Clearing first restarts both effects from empty instead of adding to particles still
            // alive from the previous item.
            ClearVFX();

            m_cacheFx.Play();
            m_cacheFx2.Play();
        }

        private void ClearVFX()
        {
            m_cacheFx.Clear();
            m_cacheFx2.Clear();
        }

        public void HideMesh()
        {
            m_cachePos.gameObject.SetActive(false);
        }

        public void ShowMesh()
        {
            m_cachePos.gameObject.SetActive(true);
        }

        public void AnimateInItem(ILootCacheItem item, Action onCompleted)
        {    
            PlayVFX();

            m_activeItem = CreateItemMesh(item);

            // Unknown item types, and wands whose prefab fails to load, yield null; the callback
            // then runs at once so the caller's sequence still advances.
            if (m_activeItem == null)
            {
                onCompleted();
                return;
            }
            
            // The instantiated prefab's own position and scale become the tween targets; the item
            // then starts at the cache's position with zero scale and grows out of it.
            var scale = m_activeItem.transform.localScale;
            var position = m_activeItem.transform.position;

            m_activeItem.transform.position = this.transform.position;
            m_activeItem.transform.localScale = Vector3.zero;

            // Both tweens use m_itemAnimationSpeed as their duration. Only the move carries the
            // completion, which also starts the LootCacheItemRotator the spawned item is expected
            // to have.
            m_activeItem.transform.DOMove(position, m_itemAnimationSpeed).OnComplete(() =>
            {
                m_activeItem.GetComponent<LootCacheItemRotator>().StartLerping();
                onCompleted();
            });
            m_activeItem.transform.DOScale(scale, m_itemAnimationSpeed);
        }

        public void AnimateOutItem(Action onCompleted)
        {
            // Nothing is on show, for example after a null mesh, so it completes immediately.
            if (m_activeItem == null)
            {
                onCompleted();
                return;
            }

            // Rises one unit in 0.5 s while shrinking over 0.6 s; the callback sits on the longer
            // scale tween, so the object is destroyed only after both finish.
            m_activeItem.transform.DOMove(m_activeItem.transform.position + Vector3.up * 1, 0.5f);
            m_activeItem.transform.DOScale(Vector3.zero, 0.6f).OnComplete(() =>
            {
                // Unity's equality treats a destroyed object as null, so a later AnimateOutItem
                // with no new item goes straight to onCompleted.
                Destroy(m_activeItem);
                onCompleted();
            });
        }

        /// <summary>
        /// Dispatches by runtime type in a fixed order; the first matching check wins, and any
        /// other ILootCacheItem returns null.
        /// </summary>
        private GameObject CreateItemMesh(ILootCacheItem item)
        {
            // Check types
            if (item is VirtualCurrencyLootCacheItem)
            {
                return CreateVirtualCurrencyMesh(item as VirtualCurrencyLootCacheItem);
            }

            // Check mask types
            if (item is MaskLootCacheItem)
            {
                return CreateMaskMesh(item as MaskLootCacheItem);
            }

            // Check outfit types
            if (item is OutfitLootCacheItem)
            {
                return CreateOutfitMesh(item as OutfitLootCacheItem);
            }

            // Check wand types
            if (item is WandLootCacheItem)
            {
                return CreateWandMesh(item as WandLootCacheItem);
            }

            return null;
        }

        // Make dust container
        private GameObject CreateVirtualCurrencyMesh(VirtualCurrencyLootCacheItem currencyItem)
        {
            // Every currency item uses the same Standard container; only the vial material
            // differs.
            var newMesh = Instantiate(m_dustContainers.Standard);

            // Change texture
            var childObject = newMesh.transform.Find("dustcontainer_mid_vial");
            // Transform.Find with a plain name searches only direct children, so the vial must be
            // an immediate child with exactly that name. Its first renderer gets the material
            // named by TextureName from the Vanity bundle.
            var mr = childObject.GetComponentInChildren<Renderer>();
            var newMat = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, currencyItem.TextureName);
            mr.material = newMat;

            return newMesh;
        }

        // Make mask mesh and change material
        private GameObject CreateMaskMesh(MaskLootCacheItem maskItem)
        {
            GameObject mesh;

            // An unmapped mask value throws rather than returning null, so it does not fall back
            // to the skip path in AnimateInItem.
            switch (maskItem.Mesh)
            {
                case MaskMeshType.Termite:
                    mesh = m_masks.Termite;
                    break;

                case MaskMeshType.Descendant:
                    mesh = m_masks.Descendant;
                    break;

                case MaskMeshType.Tranquil:
                    mesh = m_masks.Tranquil;
                    break;

                case MaskMeshType.Guard:
                    mesh = m_masks.Guard;
                    break;

                case MaskMeshType.Frenzied:
                    mesh = m_masks.Frenzied;
                    break;

                case MaskMeshType.Plague:
                    mesh = m_masks.Plague;
                    break;

                case MaskMeshType.Chameleon:
                    mesh = m_masks.Charmeleon;
                    break;

                case MaskMeshType.Skull:
                    mesh = m_masks.Skull;
                    break;

                default:
                    throw new NotImplementedException("MaskMeshType not implemented: " + maskItem.Mesh);
            }

            var newMesh = Instantiate(mesh);

            // Pick mask material
            var newSkin = GameControl.Instance.Platform.GetMaskObjects().FirstOrDefault(p => p.Key == maskItem.Skin);

            // The skin is matched by key in the platform's mask list; only the first Renderer
            // found in the spawned hierarchy gets that skin's default material.
            var mr = newMesh.GetComponentInChildren<Renderer>();
            var newMat = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, newSkin.Value.DefaultMaterialName);
            mr.material = newMat;

            return newMesh;
        }

        // Make mesh and change material
        private GameObject CreateOutfitMesh(OutfitLootCacheItem outfitItem)
        {
            GameObject mesh;

            // Same mapping pattern as masks; an unmapped character type throws.
            switch (outfitItem.Mesh)
            {
                case CharacterType.Weyman:
                    mesh = m_outfits.Weyman;
                    break;

                case CharacterType.Blau:
                    mesh = m_outfits.Blau;
                    break;

                case CharacterType.Inquisitor:
                    mesh = m_outfits.Inquisitor;
                    break;

                case CharacterType.Fennec:
                    mesh = m_outfits.Fennec;
                    break;

                case CharacterType.Knot:
                    mesh = m_outfits.Knot;
                    break;

                case CharacterType.Takeo:
                    mesh = m_outfits.Takeo;
                    break;

                default:
                    throw new NotImplementedException("CharacterType not implemented: " + outfitItem.Mesh);
            }

            var newMesh = Instantiate(mesh);

            // Pick outfit material
            var newSkin = GameControl.Instance.Platform.GetOutfitObjects().FirstOrDefault(p => p.Key == outfitItem.Skin);

            // As with masks, only the first Renderer found receives the outfit skin's material.
            var mr = newMesh.GetComponentInChildren<Renderer>();
            var newMat = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, newSkin.Value.DefaultMaterialName);
            mr.material = newMat;

            return newMesh;
        }

        // Spawn wand; direct children get the wand material, every other renderer gets the relic material.
        private GameObject CreateWandMesh(WandLootCacheItem wandItem)
        {
            // The prefab is looked up by the enum value's name, so renaming an enum member or the
            // bundle asset breaks the lookup; a missing asset returns null and the item is
            // skipped.
            var mesh = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.CombinedVanity, wandItem.Mesh.ToString());

            if (mesh == null) return null;

            var newMesh = Instantiate(mesh);

            // The wand skin is keyed by the mesh value itself, not by a separate skin id as with
            // masks and outfits.
            var newSkin = GameControl.Instance.Platform.GetWandObjects().FirstOrDefault(p => p.Key == wandItem.Mesh);

            // load wand mat & relic mat
            var newMat = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, newSkin.Value.DefaultMaterialName);
            var relicMat = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Default, "relic");

            // GetComponentsInChildren returns renderers on the root and on all of its descendants.
            var meshes = newMesh.GetComponentsInChildren<Renderer>();
            
            foreach (var mr in meshes)
            {
                // Only renderers whose parent is the spawned root count as the wand body.
                if (mr.transform.parent.gameObject == newMesh)
                {
                    mr.material = newMat;
                }
                else if (relicMat != null)
                {
                    // If the relic material fails to load, the other renderers keep their prefab
                    // materials.
                    mr.material = relicMat;
                }
            }
            return newMesh;
        }
    }
}
