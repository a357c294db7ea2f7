/*
 * Each time the object is enabled, sends its AudioSource's output to one of SoundManager's
 * asset-bundle mixer groups, picked by an index set in the Inspector.
 */
using Assets.Scripts;
using UnityEngine;

namespace Assets.Scripts.Sound 
{
    [RequireComponent(typeof(AudioSource))]
    public class AssetBundleSfx : MonoBehaviour
    {
        [SerializeField] private int m_mixerGroupIndex;

        
        //==============================================================================================

        
        private void OnEnable()
        {
            // Leaves the output unchanged when there are no groups or the index is too high; for
            // example, index 3 with three groups returns here.
            if (PunSingleton<SoundManager>.Instance.m_assetBundleGroups == null || 
                PunSingleton<SoundManager>.Instance.m_assetBundleGroups.Length <= m_mixerGroupIndex)
            {
                return;
            }
            GetComponent<AudioSource>().outputAudioMixerGroup = PunSingleton<SoundManager>.Instance.m_assetBundleGroups[m_mixerGroupIndex];
        }
    }
}
