/*
 * Loads asset bundles from the streaming assets folder, caches each one under its lowercased name,
 * and returns assets from them. On Android the load runs as a coroutine on GameControl and reports
 * through the callback later. On Windows it finishes synchronously. On any other platform nothing
 * loads and the callback is never called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Enums;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class AssetBundleManager
    {
        /// <summary>
        /// Keyed by lowercased bundle name. An entry exists only after a bundle has loaded
        /// successfully.
        /// </summary>
        private readonly Dictionary<string, AssetBundle> m_bundles = new Dictionary<string, AssetBundle>();

        #region Loading

        /// <summary>
        /// Yields until the WWW request completes. It reports success only if a bundle can be read
        /// from the response.
        /// </summary>
        private IEnumerator LoadAndroidBundle(string bundleName, Action<bool> loaded)
        {
            var path = Path.Combine(Application.streamingAssetsPath, bundleName);
            var www = new WWW(path);
            yield return www;

            var bundle = www.assetBundle;
            if (bundle == null)
            {
                loaded?.Invoke(false);
                yield break;
            }

            m_bundles.Add(bundleName, bundle);
            loaded?.Invoke(true);
        }

        private void LoadPcBundle(string bundleName, Action<bool> loaded)
        {
            var path = Application.streamingAssetsPath + "/" + bundleName;
            if (!File.Exists(path))
            {
                //streaming asset bundle does not exist
                loaded?.Invoke(false);
                return;
            }

            var bundle = AssetBundle.LoadFromFile(path);
            if (bundle == null)
            {
                loaded?.Invoke(false);
                return;
            }

            m_bundles.Add(bundleName, bundle);
            loaded?.Invoke(true);
        }

        #endregion

        #region Public methods

        public void LoadAssetBundle(string bundleName, Action<bool> loaded)
        {
            bundleName = bundleName.ToLower();

            // An already cached bundle returns early without invoking the callback.
            if (m_bundles.ContainsKey(bundleName))
            {
                return;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                GameControl.Instance.StartCoroutine(LoadAndroidBundle(bundleName, loaded));
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                LoadPcBundle(bundleName, loaded);
            }
        }

        public void UnloadAssetBundle(string bundleName)
        {
            bundleName = bundleName.ToLower();

            if (!m_bundles.ContainsKey(bundleName))
            {
                return;
            }

            // Unload(true) also destroys objects already loaded from the bundle, so assets handed
            // out by LoadAsset stop being valid.
            m_bundles[bundleName].Unload(true);
            m_bundles.Remove(bundleName);
        }

        public T LoadAsset<T>(string bundleName, string name, bool forceLoadBundle = true) where T : UnityEngine.Object
        {
            bundleName = bundleName.ToLower();

            if (m_bundles.ContainsKey(bundleName))
            {
                return m_bundles[bundleName].LoadAsset<T>(name);
            }

            if (!forceLoadBundle)
            {
                return null;
            }

            // On Windows this load is synchronous, so the retry finds the bundle. On Android the
            // coroutine has not finished yet, so the retry, which passes forceLoadBundle as false,
            // returns null.
            LoadAssetBundle(bundleName, result => { });
            return LoadAsset<T>(bundleName, name, false);
        }

        public T[] LoadAssets<T>(string bundleName, bool forceLoadBundle = true) where T : UnityEngine.Object
        {
            bundleName = bundleName.ToLower();

            if (m_bundles.ContainsKey(bundleName))
            {
                return m_bundles[bundleName].LoadAllAssets<T>();
            }

            if (!forceLoadBundle)
            {
                return null;
            }

            LoadAssetBundle(bundleName, result => { });
            // Works like LoadAsset: one load attempt, then a single retry that cannot start
            // another load.
            return LoadAssets<T>(bundleName, false);
        }

        #endregion
    }
}
