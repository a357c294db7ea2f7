/*
 * Shows or hides one wand model with a dissolve shader effect driven by the "_SliceAmount"
 * material float, where 0 is fully visible and 1 is fully dissolved. Awake forwards this object's
 * Interactable events to the linked WorkshopWand. SetActive locks interaction when hiding, then
 * either switches at once or keeps the object active while the Dissolve coroutine fades it. When
 * Dissolve finishes, it unlocks interaction if the wand is shown or deactivates the object if it
 * is hidden. WorkshopWand reads the three collider properties to take over the active wand's
 * colliders.
 */
using Assets.Scripts.Enums;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.InteractObjects
{
    [RequireComponent(typeof (InteractableGameObject))]
    public class WandHandle : MonoBehaviour
    {
        [Header("Wand Handle")] 
        [SerializeField]
        private WorkshopWand m_workshopWand;
        [SerializeField]
        private Texture m_wandTexture;
        [SerializeField]
        private Renderer m_mainMeshRenderer;
        [SerializeField]
        private Renderer[] m_additionalWandRenderers;
        [SerializeField]
        private BoxCollider m_baseCollider;
        [SerializeField]
        private BoxCollider m_tipCollider;
        [SerializeField]
        private BoxCollider m_relicCollider;

        private Interactable m_interactable;
        public BoxCollider BaseCollider { get { return m_baseCollider; } }
        public BoxCollider TipCollider { get { return m_tipCollider; } }
        public BoxCollider RelicCollider { get { return m_relicCollider; } }

        private void Awake()
        {
            m_interactable = GetComponent<Interactable>();
            m_interactable.OnInteract += m_workshopWand.Interact;
        }

        public void SetActive(bool active, bool dissolve = true)
        {
            if (active)
            {
                if (m_workshopWand != null && m_mainMeshRenderer != null)
                {
                    // The first additional renderer becomes the handle that WorkshopWand slides,
                    // so this array needs at least one entry when showing.
                    m_workshopWand.m_wandHandle = m_additionalWandRenderers[0];
                }
            }
            else
            {            
                m_interactable.LockInteraction(true);
                m_interactable.LockLook(true);
            }

            if (!dissolve)
            {
                gameObject.SetActive(active);
                // Setting the final slice value here lets a later dissolve start from the correct
                // state.
                if (m_mainMeshRenderer.material.HasProperty("_SliceAmount"))
                {
                    SetDissolveValue(active ? 0.0f : 1.0f);
                }
                return;
            }

            // The object must be active for StartCoroutine to run, even when hiding; Dissolve
            // deactivates it at the end.
            gameObject.SetActive(true);
            StartCoroutine(Dissolve(active));
        }

        private IEnumerator Dissolve(bool enable)
        {
            if (m_mainMeshRenderer.material.HasProperty("_SliceAmount"))
            {
                m_mainMeshRenderer.material.mainTexture = m_wandTexture;
                // Starting from the current value lets a fade that was interrupted midway continue
                // from where it was instead of jumping.
                float startValue = m_mainMeshRenderer.material.GetFloat("_SliceAmount");
                float endValue = enable ? 0.0f : 1.0f;

                float t = 0.0f;
                while (t < 1.0f)
                {
                    // t grows by frame time, so the fade takes about one second. Mathf.Lerp clamps
                    // t, so a final t above 1 still yields exactly endValue.
                    t += Time.deltaTime;
                    float lerpValue = Mathf.Lerp(startValue, endValue, t);
                    SetDissolveValue(lerpValue);
                    yield return null;
                }
            }

            // If the material has no "_SliceAmount", the loop is skipped and this end state is
            // applied on the first frame.
            if (enable)
            {
                // A wand being shown stays locked for the whole fade-in and opens only here.
                m_interactable.InteractionLocked = false;
                m_interactable.LookLocked = false;
            }
            else
            {
                gameObject.SetActive(false);
            } 
        }

        private void SetDissolveValue(float value)
        {
            // Renderer.material gives each renderer its own material instance, so the value is set
            // on every renderer separately.
            m_mainMeshRenderer.material.SetFloat("_SliceAmount", value);
            if (m_additionalWandRenderers != null && m_additionalWandRenderers.Length > 0)
            {
                for (int i = 0; i < m_additionalWandRenderers.Length; i++)
                {
                    m_additionalWandRenderers[i].material.SetFloat("_SliceAmount", value);
                }
            }
        }
    }
}
