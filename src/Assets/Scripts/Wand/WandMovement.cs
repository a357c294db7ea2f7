/*
 * Syncs the wand transform over Photon and keeps a two-level calibration hierarchy for phone
 * rotations. The writer sends position then rotation, and the reader must take them in that same
 * order. When connected, `Start` creates a calibration-space parent with a replica child.
 * `SetCalibration` fixes the parent once to the inverse of a reference rotation.
 * `SetReplicaRotation` then sets the child, so the replica's world rotation is relative to that
 * reference pose.
 */
using UnityEngine;

namespace Assets.Scripts.Wand
{
    public class WandMovement : WandBase
    {
        private Transform m_wandReplica;
        private Transform m_phoneSpace;

        private bool m_calibrationDone = false;
        public bool HasCalibrated => m_calibrationDone;

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
            }
            else
            {
                transform.position = (Vector3)stream.ReceiveNext();
                transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }

        protected virtual void Start()
        {
            // Without a connection no replica is made, and `SetCalibration` then returns without
            // doing anything.
            if (!PhotonNetwork.connected)
                return;

            CreateReplica();
        }

        private void Update()
        {
            // Fix weird player issue where local position is all of a sudden something else.
            if (transform.localPosition != Vector3.zero)
                transform.localPosition = Vector3.zero;
        }

        private void CreateReplica()
        {
            GameObject phoneSpace = new GameObject("PhoneCalibrationSpace");
            GameObject replica = new GameObject("WandReplica");
            replica.transform.SetParent(phoneSpace.transform);

            m_phoneSpace = phoneSpace.transform;
            m_wandReplica = replica.transform;
        }

        public void SetCalibration(Quaternion rotation)
        {
            // Calibration is one-shot: later calls are ignored, so the reference pose stays fixed.
            if (m_calibrationDone || m_wandReplica == null)
                return;

            m_calibrationDone = true;

            // Swaps the y and z components. For example, (0.1, 0.2, 0.3, 0.9) becomes (0.1, 0.3,
            // 0.2, 0.9). `SetReplicaRotation` uses the same swap, so both rotations stay in one
            // convention.
            var switchedRotation = new Quaternion(rotation.x, rotation.z, rotation.y, rotation.w);
            m_phoneSpace.rotation = Quaternion.Inverse(switchedRotation);
        }

        public void SetReplicaRotation(Quaternion rotation)
        {
            var switchedRotation = new Quaternion(rotation.x, rotation.z, rotation.y, rotation.w);
            // With the parent at the inverse reference, passing the calibration rotation again
            // gives the replica an identity world rotation.
            m_wandReplica.localRotation = switchedRotation;
        }
    }
}
