/*
 * Loads Unity asset bundles chosen by the platform flags each time a scene loads, and swaps scene
 * materials for platform-specific ones taken from those bundles. SceneLoaded picks the bundle list
 * (and, on PC, a per-scene bundle), then either starts loading the list through the shared
 * AssetBundleManager or, if everything has loaded before, goes straight to material replacement.
 * BundleLoaded counts successful loads and raises OnBundlesLoaded when all have arrived;
 * BundlesLoaded, subscribed in OnEnable, then sets HasLoaded and replaces materials. LoadAsset
 * maps a bundle type and the platform to a bundle name and a prefixed asset name, and the material
 * helpers try the Default bundle before the Vanity one.
 */
namespace Assets.Scripts.Platform
{
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Assets.Scripts.Enums;
	using Assets.Scripts.Utils;

	/// <summary>
	/// Load asset bundles based off the current platform and sets up the scene.
	/// </summary>
	public class AssetHandler : MonoSingleton<AssetHandler>
	{
		/// <summary>
		/// Set to true only by BundlesLoaded and never reset, so later scene loads skip bundle
		/// loading and only replace materials.
		/// </summary>
		public bool HasLoaded
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised once the count of successful loads equals the length of the bundle list; while
		/// enabled, this class subscribes its own BundlesLoaded handler, so outside subscribers are
		/// called alongside it.
		/// </summary>
		public System.Action OnBundlesLoaded;
		/// <summary>
		/// Passes on the result of loading the per-scene bundle, which is only requested on PC.
		/// </summary>
		public System.Action<bool> OnSceneBundlesLoaded;

		/// <summary>
		/// Static, so every AssetHandler instance shares one manager and the bundles it holds;
		/// created by the first Awake.
		/// </summary>
		static AssetBundleManager sm_assetBundleManager;

		int m_numberOfBundlesLoaded;
		/// <summary>
		/// Starts empty; if the platform has neither the Android nor the PC flag it stays empty,
		/// LoadAssetBundles requests nothing, OnBundlesLoaded is never raised and HasLoaded stays
		/// false.
		/// </summary>
		string[] m_bundles = new string[] { };
		string m_sceneBundleName;

		#region Initialization

		private void Awake()
		{
			if (sm_assetBundleManager == null)
			{
                sm_assetBundleManager = new AssetBundleManager();
			}
		}

		private void OnEnable()
		{
			SceneManager.sceneLoaded += SceneLoaded;

			OnBundlesLoaded += BundlesLoaded;
		}

		private void OnDisable()
		{
			SceneManager.sceneLoaded -= SceneLoaded;

			OnBundlesLoaded -= BundlesLoaded;
		}

        private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            // The success count restarts on every scene load.
            m_numberOfBundlesLoaded = 0;

			if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
			{
				m_bundles = new string[] {
					"sound",
					"m_platform",
					"m_vanity",
                    "m_spells",
                    "vanity",
				};
			}
			else if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
			{
				m_bundles = new string[] {
					"sound",
					"pc",
					"pc_platform",
					"pc_vanity",
                    "pc_spells",
                    "vanity",
				};

                // The previous scene's bundle is unloaded before the next one is named, so this
                // handler holds at most one "level." bundle.
                if (!string.IsNullOrEmpty(m_sceneBundleName))
                {
                    sm_assetBundleManager.UnloadAssetBundle(m_sceneBundleName);
                }

                // For example, a scene named "Arena" gives the bundle name "level.arena".
                m_sceneBundleName = "level." + scene.name.ToLower();

                LoadSceneBundle();
			}

			if (HasLoaded)
			{
				ChangePlatformMaterials();
			}
			else
			{
                LoadAssetBundles();
			}
        }

        #endregion

        #region Assets

        private void LoadAssetBundles()
        {
            foreach (var bundle in m_bundles)
            {
                sm_assetBundleManager.LoadAssetBundle(bundle, BundleLoaded);
            }
		}

        private void BundleLoaded(bool result)
        {
            // A failed load is not counted, so if any bundle in the list fails, the count never
            // reaches the list length and OnBundlesLoaded is not raised.
            if (result == false)
            {
                return;
            }

            m_numberOfBundlesLoaded++;

            if (m_numberOfBundlesLoaded == m_bundles.Length)
            {
                OnBundlesLoaded?.Invoke();
            }
		}

		private void BundlesLoaded()
		{
			HasLoaded = true;

			ChangePlatformMaterials();
		}

		private void LoadSceneBundle()
		{
            sm_assetBundleManager.LoadAssetBundle(m_sceneBundleName, SceneBundleLoaded);
		}

        private void SceneBundleLoaded(bool result)
        {
            OnSceneBundlesLoaded?.Invoke(result);
        }

		private void ChangePlatformMaterials()
		{
            // Android keeps the materials already in the scene; ReplaceMaterial and
            // ReplaceMaterials likewise return their input unchanged there.
            if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
            {
                return;
            }

			var rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();

			foreach (var rootObject in rootObjects)
			{
				// Passing true includes renderers on inactive objects.
				UpdateRendererMaterials(rootObject.GetComponentsInChildren<Renderer>(true));
			}
		}

		public void UpdateRendererMaterials(Renderer[] renderers)
		{
			foreach (var rendererItr in renderers)
			{
				// Reading Renderer.material gives the renderer its own material instance, whose
				// name carries the " (Instance)" suffix that LoadAsset strips.
				var mat = LoadAsset<Material>(AssetBundleType.Default, rendererItr.material.name);

				if (mat != null)
				{
					rendererItr.sharedMaterial = mat;
					// The shader is replaced by the one Shader.Find returns for the same name;
					// because sharedMaterial is the bundle's material, this change reaches every
					// renderer that uses it.
					rendererItr.sharedMaterial.shader = Shader.Find(rendererItr.sharedMaterial.shader.name);
				}
				else
				{
					mat = LoadAsset<Material>(AssetBundleType.Vanity, rendererItr.material.name);

					if (mat != null)
					{
						rendererItr.sharedMaterial = mat;
						rendererItr.sharedMaterial.shader = Shader.Find(rendererItr.sharedMaterial.shader.name);
					}
				}
			}
		}

		public Material ReplaceMaterial(Material material)
		{
            if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
            {
                return material;
            }

			var newMaterial = LoadAsset<Material>(AssetBundleType.Default, material.name);

			if (newMaterial != null)
			{
				return newMaterial;
			}

			newMaterial = LoadAsset<Material>(AssetBundleType.Vanity, material.name);

			if (newMaterial != null)
			{
				return newMaterial;
			}

			return material;
		}

		public Material[] ReplaceMaterials(Material[] materials)
		{
            if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.Android))
            {
                return materials;
            }

            // A new array is returned; each slot holds the Default match, else the Vanity match,
            // else the original material.
            Material[] newMaterials = new Material[materials.Length];

			for (int i = 0; i < materials.Length; i++)
			{
				var newMaterial = LoadAsset<Material>(AssetBundleType.Default, materials[i].name);

				if (newMaterial != null)
				{
					newMaterials[i] = newMaterial;

					continue;
				}

				newMaterial = LoadAsset<Material>(AssetBundleType.Vanity, materials[i].name);

				if (newMaterial != null)
				{
					newMaterials[i] = newMaterial;

					continue;
				}

				newMaterials[i] = materials[i];
			}

			return newMaterials;
		}

        public T LoadAsset<T>(AssetBundleType assetBundleType, string assetName) where T : Object
        {
            // Strips the instance suffix and both platform prefixes wherever they appear, so
            // "M_Stone (Instance)" and "PC_Stone" both become "Stone" before the case below adds
            // the prefix it needs.
            assetName = assetName
                .Replace(" (Instance)", string.Empty)
                .Replace("M_", string.Empty)
                .Replace("PC_", string.Empty)
                .Trim();

            switch (assetBundleType)
            {
                case AssetBundleType.Default:
                    string bundleName = null;

                    // Only PC has a Default bundle; on other platforms this case breaks out and
                    // the method returns null, which sends the material helpers on to the Vanity
                    // bundle. Example: "Stone" on PC is looked up as "PC_Stone" in "pc".
                    if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
                    {
                        bundleName = "pc";

                        assetName = "PC_" + assetName;

                        return sm_assetBundleManager.LoadAsset<T>(bundleName, assetName, true);
                    }

                    break;
                // Combined vanity uses the same bundle and the unprefixed name on every platform.
                case AssetBundleType.CombinedVanity:
                    bundleName = "vanity";

                    return sm_assetBundleManager.LoadAsset<T>(bundleName, assetName, true);
                case AssetBundleType.Vanity:
                    if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
                    {
                        bundleName = "pc_vanity";

                        assetName = "PC_" + assetName;
                    }
                    else
                    {
                        bundleName = "m_vanity";

                        assetName = "M_" + assetName;
                    }

                    return sm_assetBundleManager.LoadAsset<T>(bundleName, assetName, true);
                case AssetBundleType.Spells:
                    if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
                    {
                        bundleName = "pc_spells";

                        assetName = "PC_" + assetName;
                    }
                    else
                    {
                        bundleName = "m_spells";

                        assetName = "M_" + assetName;
                    }

                    return sm_assetBundleManager.LoadAsset<T>(bundleName, assetName, true);
                // Unlike Vanity and Spells, Platform bundles are searched with the unprefixed
                // name.
                case AssetBundleType.Platform:
                    if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
                    {
                        bundleName = "pc_platform";
                    }
                    else
                    {
                        bundleName = "m_platform";
                    }

                    return sm_assetBundleManager.LoadAsset<T>(bundleName, assetName, true);
                // Any enum value not handled above throws instead of returning null.
                default:
                    throw new System.NotImplementedException("AssetBundleType not implemented: " + assetBundleType);
            }

            return null;
        }

        public GameObject[] LoadSceneAssets()
        {
            // Uses the bundle name set by the last PC scene load; m_sceneBundleName stays null
            // until a PC scene load sets it.
            return sm_assetBundleManager.LoadAssets<GameObject>(m_sceneBundleName, true);
        }

		#endregion
	}
}
