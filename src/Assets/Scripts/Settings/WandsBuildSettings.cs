/*
 * Asset that holds the values used at run time, in the editor and in builds: version strings,
 * connection type, target platform, and each Android platform's bundle ID and version code.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    /// <summary>
    /// A scriptable object containing all the necessary settings for run-time, editor and build operations
    /// </summary>
    public class WandsBuildSettings : ScriptableObject
    {
        public string GameVersion;
        public string NetworkVersion;
        public string PlayfabVersion;
        public ConnectionType ConnectionType = ConnectionType.Debug;
        public PlatformType Platform;
        public bool IsChinaBuild = false;

        /// <summary>
        /// Android bundle specifics
        /// </summary>
        public Dictionary<PlatformType, string> AndroidBundleIDs = new Dictionary<PlatformType, string>()
        {
            {PlatformType.GearVr, "com.example_one.Wands" },
            {PlatformType.Daydream, "com.exampleone.Wands" },
            {PlatformType.Pico, "com.exampletwo.Wands" }
        };

        /// <summary>
        /// Unity does not serialize a plain Dictionary, so the bundle IDs above always come from
        /// their initializer. This concrete subclass exists so the version codes can be serialized
        /// and edited on the asset.
        /// </summary>
        [Serializable]
        public class VersionCode : SerializableDictionaryBase<PlatformType, int> { }
        /// <summary>
        /// Edited in the Inspector; code reads it through AndroidBundleVersions, which has no
        /// setter.
        /// </summary>
        [SerializeField] private VersionCode m_androidBundleVersions;
        public VersionCode AndroidBundleVersions
        { 
            get
            {
                return m_androidBundleVersions;
            }            
        }
    }
}
