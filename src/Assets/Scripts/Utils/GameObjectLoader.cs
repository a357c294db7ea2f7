using UnityEngine;
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;

namespace Assets.Scripts.Utils
{
    public class GameObjectLoader
    {
        /// <summary>
        /// Resources is tried first. Only when that load fails is the Spells asset bundle used,
        /// whatever the path.
        /// </summary>
        public static GameObject GetGameObject(string path)
        {
            //not in the resources folder, load it from the spells asset bundle
            if (Resources.Load(path) == null)
            {
                return AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Spells, path);
            }

            return Resources.Load(path) as GameObject;
        }
    }
}
