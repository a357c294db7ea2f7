/*
 * Swaps the wand's materials for the ones AssetHandler supplies at start, then lets callers choose
 * one of those materials by index and apply it, together with the wand texture, to the listed
 * renderers.
 */
using Assets.Scripts.Platform;
using UnityEngine;

namespace Assets.Scripts.Wand
{
    public class WandHandler : MonoBehaviour
    {
        [SerializeField]
        private Texture m_wandTexture;

        [SerializeField]
        private Material[] m_materials;

        public Renderer[] m_renderers;

        private void Start()
        {
            m_materials = AssetHandler.Instance.ReplaceMaterials(m_materials);

            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
            // Covers every active child renderer, not only those listed in m_renderers.
            foreach (Renderer renderer in renderers)
                renderer.sharedMaterials = AssetHandler.Instance.ReplaceMaterials(renderer.sharedMaterials);
        }

        public void SetMaterial(int materialIndex)
        {
            if (m_renderers == null || m_renderers.Length == 0)
                return;

            // Indices past the end clamp to the last material; for example, index 7 with 3
            // materials uses index 2.
            if (materialIndex >= m_materials.Length)
                materialIndex = m_materials.Length - 1;

            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].sharedMaterial = m_materials[materialIndex];
                // Setting mainTexture through sharedMaterial changes the shared material itself,
                // so every renderer that uses it shows this texture.
                m_renderers[i].sharedMaterial.mainTexture = m_wandTexture;
            }
        }
    }
}
