/*
 * Drives the charging ball visual of a spell cast. In a networked game, remote copies pin the ball
 * to the first child of their player dummy's wand every frame, and while charging the ball grows
 * from the base start scale to full size. SetActive resets that growth before the base class
 * toggles the object, and UpdateEffect advances it before passing on to any child effector.
 */
using UnityEngine;

public class CastEffectorBall : CastEffectorBase
{
    private Transform m_wandTransform;
    [SerializeField, Range(0.1f, 1.0f)] private float m_positionAdjuster = 0.5f;

    private void Start()
    {
        base.Start();
        // Offline play, or the owner's own copy, skips the wand lookup, so Update does nothing for
        // them.
        if (!NetworkUtils.ConnectedToGame || photonView.owner.isLocal) { return; }
        var player = transform.GetComponentInParent<Assets.Scripts.Player.Dummy>();
        if (player == null) { return; }
        m_wandTransform = player.WandTransform.GetChild(0);
    }

    private void Update()
    {
        if (m_wandTransform == null) { return; }
        transform.rotation = m_wandTransform.rotation;
        transform.position = m_wandTransform.position;
        // The ball is pushed forward along the wand's local z axis: the default adjuster of 0.5
        // places it 0.65 units ahead of the wand child.
        Vector3 posAdjuster = m_wandTransform.rotation * new Vector3(0f, 0f, m_positionAdjuster * 1.3f);
        transform.position += posAdjuster;
    }

    public override void SetActive(bool enable, float chargeTime)
    {
        if (enable)
        {
            m_currentTime = 0f;
            transform.localScale = m_startScale;
        }
        base.SetActive(enable, chargeTime);
    }

    public override void UpdateEffect(float chargeTime)
    {
        m_currentTime += Time.deltaTime;
        // For example, a chargeTime of 2 with 1 second elapsed gives t of 0.5, so each axis of the
        // scale is halfway from 0.25 to 1, which is 0.625.
        float t = Mathf.Clamp01(m_currentTime / chargeTime);
        transform.localScale = Vector3.Lerp(m_startScale, Vector3.one, t);
        base.UpdateEffect(chargeTime);
    }
}
