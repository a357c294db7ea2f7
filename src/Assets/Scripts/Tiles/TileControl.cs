/*
 * Shows or hides a shared list of detail prop transforms for a given tile. SetTilePropsActive
 * finds the TileTemplate whose tile matches and sets each prop active from that template's
 * m_displayValues at the same index, while SetAllPropsActive shows every prop. Nothing changes for
 * a local spectator, a null tile, empty lists, or a tile with no template or empty values.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Tiles
{
    public class TileControl : MonoSingleton<TileControl>
    {
        #region INSPECTOR VARIABLES
        [HideInInspector, SerializeField]
        public List<bool> m_detailObjectsToggle = new List<bool>();

        [HideInInspector, SerializeField]
        public List<Transform> m_detailObjects = new List<Transform>();

        [SerializeField]
        public List<TileTemplate> m_tileTemplates = new List<TileTemplate>();

        [Serializable]
        public class TileTemplate
        {
            [SerializeField]
            public Tile m_tile;

            [SerializeField]
            public bool[] m_displayValues;
        }
        #endregion

        #region Public Methods
        public void SetAllPropsActive()
        {
            for (int i = 0; i < m_detailObjects.Count; i++)
            {
                if (m_detailObjects[i] != null)
                {
                    m_detailObjects[i].gameObject.SetActive(true);
                }
            }
        }
        #endregion

        #region Private Methods
        public void SetTilePropsActive(Tile tile)
        {
            if (PlayerManager.Instance.LocalSpectator != null || tile == null)
            {
                return;
            }

            if (m_detailObjects.IsNullOrEmpty() || m_tileTemplates.IsNullOrEmpty())
            {
                return;
            }

            // This array is replaced through the out parameter by the template's own array.
            bool[] values = new bool[m_detailObjects.Count];
            if (!CanGetDisplayValues(out values, tile))
            {
                return;
            }

            for (int i = 0; i < m_detailObjects.Count; i++)
            {
                if (m_detailObjects[i] == null)
                {
                    continue;
                }

                // Reads values by prop index, so a template's array must be at least as long as
                // m_detailObjects.
                m_detailObjects[i].gameObject.SetActive(values[i]);
            }
        }

        /// <summary>
        /// The first template whose tile matches wins, and later templates for the same tile are
        /// ignored.
        /// </summary>
        private bool CanGetDisplayValues(out bool[] values, Tile tile)
        {
            values = null;
            for (int i = 0; i < m_tileTemplates.Count; i++)
            {
                if (m_tileTemplates[i].m_tile != tile)
                {
                    continue;
                }

                values = m_tileTemplates[i].m_displayValues;
                break;
            }

            return values != null && values.Length > 0;
        }
        #endregion
    }
}
