/*
 * Serializable inspector pair of a detail transform and its active flag.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
    [Serializable]
    public class DetailObjects
    {
        [SerializeField]
        public Transform m_detailTf;

        [SerializeField]
        public bool m_active;
    }
}
