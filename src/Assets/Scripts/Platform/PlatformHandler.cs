/*
 * Creates the active platform object from Resources and owns the scene objects built from loaded
 * asset bundles. InstantiatePlatformObject makes the platform a child of this object and
 * initialises it. Each OnSceneBundlesLoaded event from AssetHandler replaces the objects from the
 * previous load with fresh ones.
 */
namespace Assets.Scripts.Platform
{
    using System.Collections.Generic;
    using Assets.Scripts.Enums;
    using UnityEngine;

    /// <summary>
    /// Loads the Platform scene's code and assets.
    /// </summary>
    public class PlatformHandler : MonoBehaviour
    {
        /// <summary>
        /// Instances created by SceneBundleLoaded, kept so that the next load or DestroyObjects can
        /// remove them.
        /// </summary>
        private List<GameObject> m_gameObjects = new List<GameObject>();

        public Platform Bridge { get; private set; }

        private void Awake()
        {
            AssetHandler.Instance.OnSceneBundlesLoaded += this.SceneBundleLoaded;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the AssetHandler singleton from calling back into this destroyed
            // component.
            AssetHandler.Instance.OnSceneBundlesLoaded -= this.SceneBundleLoaded;
        }

        public void InstantiatePlatformObject(PlatformType type)
        {
            // The path is built from the enum name, e.g. PlatformType.Steam loads
            // "Platform/SteamPlatform"; a missing prefab throws below.
            GameObject platformPrefab = Resources.Load(string.Concat("Platform/", type, "Platform")) as GameObject;
            if (platformPrefab == null)
            {
                throw new System.NotImplementedException("PlatformType not found in Resources: " + type);
            }

            GameObject platformObject = Instantiate(platformPrefab, transform);
            Bridge = platformObject.GetComponent<Platform>();
            Bridge.InitializeCore();
        }

        public void SceneBundleLoaded(bool loadedSuccessfully)
        {
            // Old objects are cleared first, even when the load failed, so a failed reload leaves
            // nothing stale behind.
            DestroyObjects();

            if (!loadedSuccessfully)
            {
                return;
            }

            GameObject[] gameObjects = AssetHandler.Instance.LoadSceneAssets();
            foreach (GameObject gameObject in gameObjects)
            {
                GameObject obj = Instantiate(gameObject, transform);
                this.m_gameObjects.Add(obj);
            }
        }

        public void DestroyObjects()
        {
            foreach (GameObject obj in m_gameObjects)
            {
                Destroy(obj);
            }

            m_gameObjects.Clear();
        }
    }
}
