/*
 * Interactable that switches a list of renderer pairs between their default and highlight
 * materials as the player looks at the object and away from it. It raises the base look events
 * before each switch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    public class InteractableGameObject : Interactable
    {
        [SerializeField] 
        private List<RendererMaterialPair> m_meshMaterials;

        protected virtual void Start()
        {
            // Prepares the highlight material of each pair once at startup.
            foreach (RendererMaterialPair pair in m_meshMaterials)
            {
                pair.ReplaceHighlightMaterial();
            }
        }

        public override void LookEnter()
        {
            if (LookLocked)
            {
                return;
            }

            // Raises OnLookEnter first, then swaps to the highlight materials; LookExit follows
            // the same order with the defaults.
            base.LookEnter();

            foreach (RendererMaterialPair pair in m_meshMaterials)
            {
                pair.AssignHighlightMaterial();
            }
        }

        public override void LookExit()
        {
            if (LookLocked)
            {
                return;
            }

            base.LookExit();

            foreach (RendererMaterialPair pair in m_meshMaterials)
            {
                pair.AssignDefaultMaterial();
            }
        }

        /// <summary>
        /// Gives every pair the same default material.
        /// </summary>
        public void SetDefaultMaterials(Material defaultMaterial)
        {
            foreach (RendererMaterialPair mat in m_meshMaterials)
            {
                mat.SetDefaultMaterial(defaultMaterial);
            }
        }
    }
}
