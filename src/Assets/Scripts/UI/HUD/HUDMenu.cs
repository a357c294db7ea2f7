/*
 * Shows the pause menu or its options sub-panel and places it in front of the local player when
 * opened. ToggleMenu drives the menu panel and rotating rings together and always closes options,
 * while ToggleOptions swaps between the menu and options panels. IsActive is true while either
 * panel is shown. When SceneControl exists, match end calls LockInteraction(false) on the resume
 * button.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.UI.HUD
{
    public class HUDMenu : MonoBehaviour
    {
        [SerializeField] private GameObject m_menuParent;
        [SerializeField] private GameObject m_optionsParent;
        [SerializeField] private GameObject m_rotatingRingsParent;
        [SerializeField] private InteractableButton m_resumeBtn;

        public bool IsActive { get { return m_menuParent.gameObject.activeSelf || m_optionsParent.gameObject.activeSelf; } }

        private void Start()
        {
            // Starts closed.
            ToggleMenu(false);
        }

        private void OnEnable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
                PunSingleton<SceneControl>.Instance.OnMatchEnd += OnMatchEnd;
        }

        private void OnDisable()
        {
            if (PunSingleton<SceneControl>.Instance != null)
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= OnMatchEnd;
        }

        private void OnMatchEnd()
        {
            m_resumeBtn.LockInteraction(false);
        }

        private void ResetPosition()
        {
            // Without a local player the menu keeps its current pose.
            if (PlayerManager.Instance.LocalPlayer == null)
                return;

            PlayerControl player = PlayerManager.Instance.LocalPlayer;
            Vector3 pos = Vector3.zero;

            // GearVr, Pico, Rift, Steam and Viveport use the aim's forward point with zero
            // arguments. Daydream uses 1.35 and lowers the result by 0.25 on y. Any other platform
            // leaves pos at the world origin.
            switch (GameControl.Instance.Platform.Type)
            {
                case PlatformType.GearVr:
                case PlatformType.Pico:
                    pos = player.Aim.GetForwardPoint(0, 0, false);
                    break;
                case PlatformType.Daydream:
                    pos = player.Aim.GetForwardPoint(1.35f, 0, false);
                    pos.y -= 0.25f;
                    break;
                case PlatformType.Rift:
                case PlatformType.Steam:
                case PlatformType.Viveport:
                    pos = player.Aim.GetForwardPoint(0, 0, false);
                    break;
            }

            // Faces the menu along the line from the aim pivot to pos.
            Quaternion rot = Quaternion.LookRotation(pos - player.Aim.AimPivotTransform.position);
            UpdatePositionAndRotation(pos, rot);
        }

        private void UpdatePositionAndRotation(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        public void ToggleMenu(bool enable, string info = null)
        {
            m_menuParent.SetActive(enable);
            // Opening or closing the menu always hides options.
            m_optionsParent.SetActive(false);
            m_rotatingRingsParent.SetActive(enable);

            // Force update UI layout
            Canvas.ForceUpdateCanvases();

            // The menu is repositioned only when opening, after the layout update, so closing
            // leaves it where it was.
            if (enable)
                ResetPosition();
        }

        public void ToggleOptions(bool active)
        {
            // Options and main menu are shown one at a time; the rings keep the state ToggleMenu
            // gave them.
            m_menuParent.SetActive(!active);
            m_optionsParent.SetActive(active);
        }
    }
}
