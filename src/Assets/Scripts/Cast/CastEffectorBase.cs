/*
 * Base for networked cast effects that can chain to an optional child effector. SetActive,
 * UpdateEffect and stream serialization each do their own work and then forward to
 * m_childEffector, so a chain of effectors acts as one. Visibility goes through the PunSetActive
 * RPC. When connected, that RPC is buffered to all clients so that later joiners receive the
 * latest state; offline, it is called directly.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CastEffectorBase : Photon.MonoBehaviour
{
    public CastEffectorBase m_childEffector;
    protected float m_currentTime;
    protected Vector3 m_startScale = new Vector3(0.25f, 0.25f, 0.25f);

    public Assets.Scripts.Wand.WandController Wand { get; set; }

    /// <summary>
    /// Photon calls this on observed components; it routes into the virtual SerializeView so
    /// subclasses can add their own fields next to the child's data.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        SerializeView(stream, info);
    }

    protected virtual void SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (m_childEffector != null)
        {
            m_childEffector.SerializeView(stream, info);
        }
    }

    protected void Start()
    {
        // Offline or on the owning client, the effect starts hidden, and when connected that hide
        // is sent to every client through the buffered RPC.
        if (!NetworkUtils.ConnectedToGame || photonView.isMine)
        {
            SetActive(false, 0f);
        }
        AwakeInit();
        if (m_childEffector != null)
        {
            // Activating and then deactivating the child runs its Awake and OnEnable once and
            // leaves it hidden.
            m_childEffector.gameObject.SetActive(true);
            m_childEffector.gameObject.SetActive(false);
        }
    }

    protected virtual void AwakeInit() { }

    public virtual void UpdateEffect(float chargeTime)
    {
        if (m_childEffector != null)
        {
            m_childEffector.UpdateEffect(chargeTime);
        }
    }

    public virtual void SetActive(bool enable, float chargeTime)
    {
        if (NetworkUtils.ConnectedToGame)
        {
            photonView.RPC("PunSetActive", PhotonTargets.AllBuffered, enable);
        }
        else
        {
            PunSetActive(enable);
        }

        if (m_childEffector != null)
        {
            m_childEffector.SetActive(enable, chargeTime);
        }
    }

    [PunRPC]
    protected virtual void PunSetActive(bool enable)
    {
        gameObject.SetActive(enable);
    }
}
