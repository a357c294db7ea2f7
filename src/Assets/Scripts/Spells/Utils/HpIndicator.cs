/*
 * World-space health bar that keeps its parent turned to face the local player around the vertical
 * axis and exposes the bar image's fill amount. It hides itself on trailer connections, reports a
 * fill of 1 when no image is set, and looks up the local player on the first Update.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Spells.Utils
{
    public class HpIndicator : MonoBehaviour
    {
        [SerializeField] private Transform m_parent;
        [SerializeField] private Image m_hp;

        private Transform m_target;

        public float FillAmount
        {
            get
            {
                return m_hp != null ? m_hp.fillAmount : 1f;
            }
        }

        private void Start()
        {
            if (NetworkMain.IsExpectedConnectionType(ConnectionType.Trailer))
            {
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (m_parent == null) { return; }
            if (m_target == null)
            {
                // Turning toward the player starts on the frame after the target is found.
                m_target = PlayerManager.Instance.LocalPlayer.transform;
            }
            else
            {
                Vector3 flattened = m_target.position - m_parent.position;
                // Zeroing y keeps the bar upright instead of tilting it toward the player's
                // height.
                flattened.y = 0;
                m_parent.rotation = Quaternion.LookRotation(flattened);
            }
        }

        public void UpdateFillAmount(float fillAmount)
        {
            if (m_hp == null) { return; }
            m_hp.fillAmount = fillAmount;
        }
    }
}
