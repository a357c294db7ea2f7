/*
 * Drives the character dummy on the vanity screen. On enable it picks a pose from the aim input
 * and subscribes to scene loads. In the Workshop scene it deactivates its object; after any other
 * scene load it removes this component. The outfit and mask methods rebuild the list of available
 * items from the platform's catalogue, keeping only items that have vanity objects. They choose or
 * cycle an index, write the chosen item back through the ref parameter, and apply it through
 * DummyResources.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.UI.Workshop;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Makes Unity add DummyResources, so the lazy DummyResources getter can find it.
    /// </summary>
    [RequireComponent(typeof(DummyResources))]
    public class DisplayDummy : MonoBehaviour
    {
        [SerializeField]
        private CharacterType m_characterType;
        [SerializeField]
        private List<OutfitType> m_availableOutfits;
        [SerializeField]
        private List<MaskType> m_availableMasks;

        /// <summary>
        /// Indexes into the lists of available items. They persist between calls so that scrolling
        /// continues from the last choice.
        /// </summary>
        private int m_currentOutfitIndex;
        private int m_currentMaskIndex;

        private DummyResources m_resources;
        private DummyMovement m_movement;

        public CharacterType CharacterType { get { return m_characterType; } }
        public DummyResources DummyResources
        {
            get
            {
                if (m_resources == null)
                {
                    m_resources = GetComponent<DummyResources>();
                }
                return m_resources;
            }
        }
        /// <summary>
        /// Cached on first access. DummyMovement is not a required component, so this can return
        /// null.
        /// </summary>
        public DummyMovement DummyMovement
        {
            get
            {
                if (m_movement == null)
                {
                    m_movement = GetComponent<DummyMovement>();
                }
                return m_movement;
            }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;

            if (GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand))
            {
                DummyResources.TriggerAnimation(DummyAnimationType.VanityMirusPose, true);
            }
            else
            {
                DummyResources.TriggerAnimation(DummyAnimationType.VanitySelectLoop, false);
            }
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Clears every mask and toggles only the renderer. The GameObject stays active.
        /// </summary>
        public void SetActive(bool enable)
        {
            DummyResources.DisableAllMasks();

            DummyResources.Renderer.enabled = enable;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            if (scene.name.Equals("Workshop"))
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Destroy(this) removes only this component, not the GameObject.
                Destroy(this);
            }
        }

        //////////////
        // Outfits  //
        //////////////

        private void GetAvailableOutfits()
        {
            // Overwrites the serialized list with the outfits for this character that also have
            // entries in the vanity system's outfit objects.
            m_availableOutfits = new List<OutfitType>();
            var outfits = GameControl.Instance.Platform.GetAllOutfits();
            foreach (var outfit in outfits[CharacterType])
            {
                if (UI_Mirus.Instance.VanitySystem.OutfitObjects.ContainsKey(outfit))
                {
                    m_availableOutfits.Add(outfit);
                }
            }
        }

        /// <summary>
        /// type is passed by ref. If a non-Frenzied mesh type yields no masks, this retries once
        /// with Frenzied, and the caller sees the changed type. A type missing from the catalogue
        /// returns at once with an empty list and no retry.
        /// </summary>
        private void GetAvailableMasks(ref MaskMeshType type)
        {
            m_availableMasks = new List<MaskType>();
            var masks = GameControl.Instance.Platform.GetAllMasks();

            if (!masks.ContainsKey(type))
            {
                return;
            }

            foreach (var mask in masks[type])
            {
                if (UI_Mirus.Instance.VanitySystem.MaskObjects.ContainsKey(mask))
                {
                    m_availableMasks.Add(mask);
                }
            }

            if (m_availableMasks.IsEmpty() && type != MaskMeshType.Frenzied)
            {
                type = MaskMeshType.Frenzied;
                GetAvailableMasks(ref type);
            }

        }

        public void SetOutfit(ref OutfitType outfit)
        {
            GetAvailableOutfits();
            // An outfit that is not in the list keeps the current index, so the ref value is
            // replaced with the outfit already shown.
            SetSkin(ref outfit, m_availableOutfits.Contains(outfit) ? m_availableOutfits.IndexOf(outfit) : m_currentOutfitIndex);
        }

        /// <summary>
        /// Uses the list built by the last SetOutfit call without rebuilding it. Wraps at both
        /// ends: with 3 outfits, going forward from index 2 gives 0, and going back from 0 gives 2.
        /// </summary>
        public void ScrollOutfit(ref OutfitType outfit, bool forward)
        {
            m_currentOutfitIndex += forward ? 1 : -1;
            var listSize = m_availableOutfits.Count - 1;

            if (m_currentOutfitIndex < 0)
            {
                m_currentOutfitIndex = listSize;
            }
            else if (m_currentOutfitIndex > listSize)
            {
                m_currentOutfitIndex = 0;
            }

            SetSkin(ref outfit, m_currentOutfitIndex);
        }

        private void SetSkin(ref OutfitType outfit, int index)
        {
            // The clamp keeps an index from SetOutfit inside the rebuilt list, which may be
            // shorter than before.
            m_currentOutfitIndex = Mathf.Clamp(index, 0, m_availableOutfits.Count - 1);
            outfit = m_availableOutfits[m_currentOutfitIndex];
            DummyResources.SetOutfit(outfit);
        }

        //////////////
        // Masks    //
        //////////////
        public void SetMask(ref MaskType mask, MaskMeshType type)
        {
            // Inquisitor dummies take no masks, so mask is left unchanged.
            if (CharacterType == CharacterType.Inquisitor)
            {
                return;
            }

            GetAvailableMasks(ref type);

            // type may now be Frenzied after the fallback in GetAvailableMasks, and that value is
            // passed on to DummyResources.
            SetMask(ref mask, type, m_availableMasks.Contains(mask) ? m_availableMasks.IndexOf(mask) : m_currentMaskIndex);
        }

        /// <summary>
        /// Wraps like ScrollOutfit, over the list from the last SetMask call.
        /// </summary>
        public void ScrollMask(ref MaskType mask, MaskMeshType type, bool forward)
        {
            m_currentMaskIndex += forward ? 1 : -1;
            int listSize = m_availableMasks.Count - 1;

            if (m_currentMaskIndex < 0)
            {
                m_currentMaskIndex = listSize;
            }
            else if (m_currentMaskIndex > listSize)
            {
                m_currentMaskIndex = 0;
            }
            SetMask(ref mask, type, m_currentMaskIndex);
        }

        private void SetMask(ref MaskType mask, MaskMeshType type, int index)
        {
            // When no masks are available, the mask and the current index are left as they are.
            if (m_availableMasks.IsEmpty())
            {
                return;
            }
            m_currentMaskIndex = Mathf.Clamp(index, 0, m_availableMasks.Count - 1);
            mask = m_availableMasks[m_currentMaskIndex];
            DummyResources.SetMask(mask, type);
        }
    }
}
