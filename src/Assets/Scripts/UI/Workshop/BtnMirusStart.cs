/*
 * Hooks the required InteractableText so each interaction clears the mirror message and performs
 * the action for m_btnPointer. StartDuel sets a ranked join state and loads level 0, DuelFriend
 * opens the duel-friend options, and Wardrobe turns off the portal effect and opens the wardrobe.
 * Color calls pass through to the InteractableText, and one lock switches interaction and look
 * together.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using UnityEngine;

namespace Assets.Scripts.UI.Workshop
{
    [RequireComponent(typeof(InteractableText))]
    public class BtnMirusStart : MonoBehaviour
    {
        #region Properties
        [Header("Mirror Options")]

        public MirusMenuType m_btnPointer;
        #endregion

        #region Private Variables
        private InteractableText m_interactable;
        #endregion

        #region Behaviors
        public void Start()
        {
            // The null check keeps the handler subscribed once even if this public Start runs
            // again.
            if (m_interactable == null)
            {
                m_interactable = GetComponent<InteractableText>();
                m_interactable.OnInteract += Interact;
            }
        }

        private void OnDestroy()
        {
            m_interactable.OnInteract -= Interact;
        }
        #endregion

        #region Helpers
        private void Interact()
        {
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);

            InteractNormal();
        }

        private void InteractNormal()
        {
            switch (m_btnPointer)
            {
                case MirusMenuType.StartDuel:
                    // The Ranked join state is set before level 0 is loaded.
                    MonoSingleton<Mirror>.Instance.SetJoinState(JoinState.Ranked);
                    MonoSingleton<Mirror>.Instance.LoadLevel(0);
                    break;
                case MirusMenuType.DuelFriend:
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.DuelFriend);
                    break;
                case MirusMenuType.Wardrobe:
                    MonoSingleton<Mirror>.Instance.SetPortalEffectActive(false, true);
                    MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.Wardrobe);
                    break;
            }
        }

        /// <summary>
        /// When LoadLevel(0) reports success, both interaction and look are locked and the mirror
        /// options close; on failure both are unlocked.
        /// </summary>
        private void LoadCompetitive()
        {
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);

            if (MonoSingleton<Mirror>.Instance.LoadLevel(0))
            {
                LockInteractionAndLook(true);
                MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(MirusMenuType.Close);
            }
            else LockInteractionAndLook(false);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Reads through to the InteractableText, which is assigned only once Start has run.
        /// </summary>
        public Color GetColor()
        {
            return m_interactable.GetColor();
        }

        public void SetColor(Color newColor)
        {
            m_interactable.SetColor(newColor);
        }

        public void LockInteractionAndLook(bool locked)
        {
            m_interactable.InteractionLocked = locked;
            m_interactable.LookLocked = locked;
        }
        #endregion
    }
}
