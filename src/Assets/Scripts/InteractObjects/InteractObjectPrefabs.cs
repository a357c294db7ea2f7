/*
 * Inspector-serialized containers that group prefab references by cosmetic category: outfits,
 * masks, wands and dust containers. RendererMaterialPair swaps one renderer's shared material
 * between a highlight material and a remembered default.
 */
using System;
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.InteractObjects
{
    //! Serializable container class that stores all of the outfit prefabs
    [Serializable]
    public class OutfitPrefabs
    {
        /// <summary>
        /// Each field is a prefab slot filled in the Inspector and stays null if left unassigned.
        /// </summary>
        public GameObject Blau;
        public GameObject Weyman;
        public GameObject Inquisitor;
        public GameObject Fennec;
        public GameObject Knot;
        public GameObject Takeo;
    }

    //! Serializable container class that stores all of the mask prefabs
    [Serializable]
    public class MaskPrefabs
    {
        public GameObject Termite;
        public GameObject Descendant;
        public GameObject Tranquil;
        public GameObject Guard;
        public GameObject Frenzied;
        public GameObject Plague;
        public GameObject Charmeleon;

        public GameObject Skull;
    }

    //! Serializable container class that stores all of the wand prefabs
    [Serializable]
    public class WandPrefabs
    {
        public GameObject Classic;
        public GameObject Inductor;
        public GameObject Sword;
        public GameObject Lion;
        public GameObject Remnant;
        public GameObject Scepter;
    }

    [Serializable]
    public class DustContainerPrefabs
    {
        public GameObject Standard;
    }

    [Serializable]
    public class RendererMaterialPair
    {
        /// <summary>
        /// Renderer and highlight material are set in the Inspector even though the fields are
        /// private.
        /// </summary>
        [SerializeField]
        Renderer m_renderer;
        [SerializeField]
        Material m_highlightMaterial;

        /// <summary>
        /// Not serialized; it holds null until ReplaceHighlightMaterial or SetDefaultMaterial fills
        /// it, so call one of those before AssignDefaultMaterial.
        /// </summary>
        Material m_defaultMaterial;

        public void AssignHighlightMaterial()
        {
            // Setting sharedMaterial swaps the material without making a per-renderer copy.
            m_renderer.sharedMaterial = m_highlightMaterial;
        }
        public void AssignDefaultMaterial()
        {
            m_renderer.sharedMaterial = m_defaultMaterial;
        }

        public void SetDefaultMaterial(Material newDefaultMaterial)
        {
            m_defaultMaterial = newDefaultMaterial;
        }

        public void ReplaceHighlightMaterial()
        {
            if (m_renderer == null) return;

            // Saves the renderer's current material as the default before swapping the highlight
            // for the one AssetHandler.ReplaceMaterial returns.
            m_defaultMaterial = m_renderer.sharedMaterial;

            m_highlightMaterial = AssetHandler.Instance.ReplaceMaterial(m_highlightMaterial);
        }
    }
}
