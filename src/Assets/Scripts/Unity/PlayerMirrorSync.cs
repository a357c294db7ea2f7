using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Copies the player's head and hands onto the Mirror's proxy transforms each frame and feeds
    /// them to the active dummy.
    /// </summary>
    public class PlayerMirrorSync : MonoBehaviour
    {
        private Transform m_head;
        private Transform m_leftHand;
        private Transform m_rightHand;

        private Vector3 m_lastKnownBodyPosition;

        private PlayerAim m_playerAim = null;
        
        // Instance of the current NPC that receives position/rotation/gesture inputs from a player in another state.
        // For example, after a duel won, this would be a NPC wizard that copied the Player's movement during the duel.
        private DummyMovement m_dummyMovement;

        private void Start()
        {
            m_playerAim = GetComponent<PlayerAim>();

            // The Mirror singleton must exist at Start; the references are cached only once.
            SetReferences();
        }

        private void SetReferences()
        {
            m_head = MonoSingleton<Mirror>.Instance.m_playerHead;
            m_leftHand = MonoSingleton<Mirror>.Instance.m_playerLeftHand;
            m_rightHand = MonoSingleton<Mirror>.Instance.m_playerRightHand;
        }

        // Update the NPC Wizard transform to match the player's recorded transform, during states 
        private void Update()
        {
            if (m_playerAim == null || m_dummyMovement == null || !m_dummyMovement.GetIkEnabled()) { return; }

            SyncMirrorDummy();
        }


        public void StartDummySync(DummyMovement dummyMovement)
        {
            // Read from the previous dummy before it is replaced; the first call yields zero.
            m_lastKnownBodyPosition = m_dummyMovement?.Body.localPosition ?? Vector3.zero;

            // A null argument resets the previous dummy's body, sets its IK weight to 0 and turns
            // its animator back on.
            if (dummyMovement == null)
            {
                ResetPreviousDummy();
                m_dummyMovement = null;
                return;
            }

            // Switching directly to another dummy leaves the previous one as it was.
            m_dummyMovement = dummyMovement;
            m_dummyMovement.AssignSolverTargets();

            StartMirrorSync();

            // IK is enabled last, so Update begins syncing only after setup is complete.
            m_dummyMovement.SetIkEnabled(true);
        }


        private void ResetPreviousDummy()
        {
            if (m_dummyMovement == null) { return; }

            m_dummyMovement.Body.localPosition = Vector3.zero;
            m_dummyMovement.Body.localRotation = Quaternion.identity;

            m_dummyMovement.SetIkWeight(0);
            m_dummyMovement.SetAnimatorActive(true);
        }

        // Starts Sync Loop between NPC Wizard and Player transforms, copy's the current body transform & the copying current position.
        private void StartMirrorSync()
        {
            SyncMirrorDummy();

            // Move the dummy to the point it was at before
            m_dummyMovement.Body.localPosition = m_lastKnownBodyPosition;

            // The solver is reset after the body is moved, so IK starts from the new body
            // position.
            m_dummyMovement.VrIk.solver.Reset();
        }

        // Sets NPC Wizard & Recorded Transform to Player's Current Transform
        private void SyncMirrorDummy()
        {
            m_head.position = m_playerAim.HeadSyncTransform.position;
            m_head.rotation = m_playerAim.HeadSyncTransform.rotation;

            m_leftHand.position = m_playerAim.LeftHandSyncTransform.position;
            m_leftHand.rotation = m_playerAim.LeftHandSyncTransform.rotation;

            m_rightHand.position = m_playerAim.RightHandSyncTransform.position;
            m_rightHand.rotation = m_playerAim.RightHandSyncTransform.rotation;

            // The head is passed as local values, while the hands are passed as transforms.
            m_dummyMovement.MirrorDummy(m_head.localPosition, m_head.localRotation, m_leftHand, m_rightHand);
        }
    }
}
