/*
 * Keeps the wand at its parent's origin, refreshes its UI every frame, and streams its world
 * position and rotation over Photon. When connected at Start, it also builds a calibration space
 * that holds a replica object. SetCalibration rotates that space once by the inverse of a
 * reference orientation, and SetReplicaRotation then sets the replica's local rotation inside it.
 */
using UnityEngine;

[RequireComponent(typeof(WandController))]
public class WandMovement : WandBase
{    
    private Transform m_wandReplica;
    private Transform m_phoneSpace;
    private bool m_calibrationDone;


    public bool HasCalibrated
    {
        get { return m_calibrationDone; }
    }

    /// <summary>
    /// The writer and the reader must use the same order: position first, then rotation.
    /// </summary>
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

    protected override void Start()
    {
        base.Start();
        if (!PhotonNetwork.connected)
            return;
        CreateReplica();
    }

    private void Update()
    {
        // Undoes any drift so the wand stays at its parent's origin.
        if (transform.localPosition != Vector3.zero)
            transform.localPosition = Vector3.zero;

        UI.UpdateUI();
    }

    private void CreateReplica()
    {
        var caliSpace = new GameObject("PhoneCalibrationSpace");
        var wandReplica = new GameObject("WandReplica");
        wandReplica.transform.SetParent(caliSpace.transform);
        m_phoneSpace = caliSpace.transform;
        m_wandReplica = wandReplica.transform;
    }

    public void SetCalibration(Quaternion rotation)
    {
        // Only the first call made while a replica exists has any effect; later calls are ignored.
        if (m_calibrationDone || m_wandReplica == null)
            return;
        m_calibrationDone = true;

        // The y and z components are swapped, the same remapping SetReplicaRotation uses, so both
        // rotations share one frame.
        var newRot = new Quaternion(rotation.x, rotation.z, rotation.y, rotation.w);
        m_phoneSpace.rotation = Quaternion.Inverse(newRot);
    }

    public void SetReplicaRotation(Quaternion rotation)
    {
        // Requires CreateReplica to have run, which happens only when connected at Start.
        var newRot = new Quaternion(rotation.x, rotation.z, rotation.y, rotation.w);
        m_wandReplica.localRotation = newRot;
    }
}
