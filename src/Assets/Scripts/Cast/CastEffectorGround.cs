/*
 * Ground-marker cast effect that keeps its position and rotation in sync over the Photon stream.
 * On activation it resets its scale and turns to face along the wielder's aim ray. Its FX_Rotation
 * components are reset to identity and are enabled or disabled together with the effect.
 */
using MagicalFX;
using UnityEngine;

public class CastEffectorGround : CastEffectorBase
{
    public FX_Rotation[] m_rotators;

    protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The child's data comes first on both the writing side and the reading side, so the read
        // order matches the write order.
        base.SerializeView(stream, info);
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

    public override void SetActive(bool enable, float chargeTime)
    {
        if (enable)
        {
            m_currentTime = 0f;
            transform.localScale = Vector3.one;
            // Wand must be assigned before the effect is enabled, because the aim direction is
            // read through it.
            transform.localRotation = Quaternion.LookRotation(Wand.Wielder.Player.Aim.RotationRay.direction);
        }
        ToggleRotators(enable);
        base.SetActive(enable, chargeTime);
    }

    private void ToggleRotators(bool enable)
    {
        if (m_rotators == null || m_rotators.Length == 0) { return; }
        for (int i = 0; i < m_rotators.Length; ++i)
        {
            m_rotators[i].transform.localRotation = Quaternion.identity;
            m_rotators[i].enabled = enable;
        }
    }
}
