/*
 * Creates the workshop's wand models on first use and gives access to them by renderer.
 * `SpawnWands` instantiates every prefab under Resources/"Wands" as a hidden child of this object
 * at 0.8 scale. It stores each prefab's first renderer, inactive ones included, in `m_wands`.
 * `GetWands` and `CanGetWand` both spawn the wands when the list is null or empty, so either can
 * be called first.
 */
using Assets.Scripts.Enums;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI.Workshop
{
    public class VanityWandHandler : MonoBehaviour
    {
        #region Inspector Variables

        [SerializeField]
        private List<Renderer> m_wands = new List<Renderer>();

        #endregion

        #region Member Access and Properties
        #endregion

        #region Monobehaviour Functions
        #endregion

        #region Public Access

        public List<Renderer> GetWands()
        {
            if (m_wands == null || m_wands.Count == 0)
                SpawnWands();

            return m_wands;
        }

        /// <summary>
        /// Appends to the existing list, so it runs only when the list is empty.
        /// </summary>
        private void SpawnWands()
        {
            var wands = Resources.LoadAll<GameObject>("Wands");
            for (int i = 0; i < wands.Length; i++)
            {
                GameObject wand = GameObject.Instantiate(wands[i]);
                wand.transform.SetParent(this.transform);
                wand.transform.localPosition = Vector3.zero;
                wand.transform.localRotation = Quaternion.identity;
                wand.transform.localScale = Vector3.one * 0.8f;
                wand.SetActive(false);
                Renderer renderer = wand.GetComponentInChildren<Renderer>(true);
                m_wands.Add(renderer);
            }
        }

        /// <summary>
        /// Returns the first renderer whose name contains the wand type's name, ignoring case, and
        /// activates that renderer's object. Returns false when no name matches.
        /// </summary>
        public bool CanGetWand(out Renderer wandRenderer, WandType type)
        {
            if (m_wands == null || m_wands.Count == 0)
                SpawnWands();

            wandRenderer = m_wands.Find((mask) => (mask.name.ToLower().Contains(type.ToString().ToLower())));

            if (wandRenderer == null)
                return false;

            wandRenderer.gameObject.SetActive(true);
            return true;
        }

        public void SetWandSelectionActive(bool enable)
        {
            gameObject.SetActive(enable);
        }
        #endregion

        #region Private Access
        #endregion
    }
}
