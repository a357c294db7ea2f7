/*
 * Gives wand components cached access to the wand transforms, the sibling controller, movement and
 * UI components, and the Wielder that holds the wand. Each property looks up its target on first
 * read and keeps the result, and it looks again on any later read while the cached field is still
 * null. The Wielder is found differently online and offline. In a match it comes from the view id
 * in the first instantiation datum, or else from a wielder with the same owner. Offline it is
 * found by walking up the hierarchy.
 */
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.Wand
{
    public abstract class WandBase : Photon.PunBehaviour
    {
        private Transform m_wandRotObject;
        private Transform m_wandObject;

        private WandController m_controller;
        private WandMovement m_movement;
        private WandUI m_ui;
        private Wielder m_wielder;

        public Transform WandRotObject
        {
            get
            {
                if (m_wandRotObject == null)
                {
                    m_wandRotObject = transform.RetrieveChild("WandRotObject");
                    // When the wand has no WandRotObject child, the one under the camera pivot is
                    // used instead, which needs Wielder and its Player to resolve first.
                    if (m_wandRotObject == null)
                        m_wandRotObject = Wielder.Player.CameraPivotTransform.RetrieveChild("WandRotObject");
                }
                return m_wandRotObject;
            }
        }

        public Transform WandObject
        {
            get
            {
                // Takes the first child of WandRotObject as the wand model, so that transform must
                // have at least one child.
                if (m_wandObject == null)
                    m_wandObject = WandRotObject.GetChild(0);
                return m_wandObject;
            }
        }

        public WandController Controller
        {
            get
            {
                if (m_controller == null)
                    m_controller = GetComponent<WandController>();
                return m_controller;
            }
        }

        public WandMovement Movement
        {
            get
            {
                if (m_movement == null)
                    m_movement = GetComponent<WandMovement>();
                return m_movement;
            }
        }

        public WandUI UI
        {
            get
            {
                if (m_ui == null)
                    m_ui = GetComponent<WandUI>();
                return m_ui;
            }
        }

        public Wielder Wielder
        {
            get
            {
                if (m_wielder == null)
                    SetWielder();
                return m_wielder;
            }
        }

        private void SetWielder()
        {
            // If connected to a match set by looking for wand id
            if (NetworkUtils.ConnectedToGame)
            {
                // The first instantiation datum must be the wielder's view id stored as an int; a
                // value of any other type makes this cast throw.
                PhotonView wielderView = PhotonView.Find((int)photonView.instantiationData[0]);
                if (wielderView != null)
                {
                    m_wielder = wielderView.GetComponent<Wielder>();
                }
                else
                {
                    // Otherwise find from PlayerManager
                    for (int i = 0; i < PlayerManager.Instance.WielderCount; i++)
                    {
                        Wielder wielder = PlayerManager.Instance.AllWielders[i];
                        // Picks the first wielder whose view has the same owner as this wand. If
                        // none matches, m_wielder stays null and the search runs again on the next
                        // read.
                        if (wielder.photonView.ownerId == photonView.ownerId)
                        {
                            m_wielder = wielder;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Otherwise set by approach
                m_wielder = GetComponentInParent<Wielder>();
                if (m_wielder == null)
                {
                    // When no Wielder sits above the wand, the parent PlayerControl's own Wielder
                    // reference is used.
                    PlayerControl player = GetComponentInParent<PlayerControl>();
                    if (player != null)
                        m_wielder = player.Wielder;
                }
            }
        }
    }
}
