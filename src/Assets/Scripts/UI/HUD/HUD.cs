/*
 * Runs the in-arena HUD: a world-fixed anchor, a timed notification panel in front of the local
 * player, the pause menu through HUDMenu, and an end-of-match panel. The notification parent
 * doubles as the end panel, so IsEndMenuActive gates ShowNotification and
 * UpdateNotificationMessage to keep the end text from being replaced. Notifications run through a
 * single stored coroutine, which a new notification, DisableNotification or opening the end panel
 * cancels. SceneControl's match end and reset events reset the menu, buttons and end panel
 * together.
 */
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.HUD
{
    public class HUD : MonoSingleton<HUD>
    {
        [SerializeField] private Color m_hudColor;

        [SerializeField] private HUDMenu m_menu;
        [Header("Notification")]
        [SerializeField] private Transform m_notificationParent;
        [SerializeField] private I2.Loc.Localize m_notificationLocalize;
        [SerializeField] private I2.Loc.LocalizationParamsManager m_notificationParams;
        [Header("Buttons")]
        [SerializeField] private GameObject m_endMenuBtnParent;

        /// <summary>
        /// World pose captured in Awake and reapplied each LateUpdate, so the HUD ignores movement
        /// of its parent. Only m_trackPosition can change, through SetTrackPosition.
        /// </summary>
        private Quaternion m_startRotation;
        private Vector3 m_trackPosition;
        /// <summary>
        /// Handle of the running timed notification. It is set to null when that notification
        /// finishes or when the end panel opens.
        /// </summary>
        private Coroutine m_notificationCoroutine = null;
        private List<TextMeshPro> m_textComponents;

        public bool IsMenuActive { get { return m_menu.IsActive; } }
        /// <summary>
        /// False while the end panel is showing, because that panel uses the same parent object.
        /// </summary>
        public bool IsNotificationActive { get { return m_notificationParent.gameObject.activeSelf && !IsEndMenuActive; } }
        public bool IsEndMenuActive { get; private set; }
        public Enums.EndState State { get; private set; }

        public bool GetAnyMenuOpen()
        {
            return IsMenuActive || IsEndMenuActive;
        }

        private void OnEnable()
        {
            // If not in development mode
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchEnd += ResetHUD;
                PunSingleton<SceneControl>.Instance.OnMatchReset += ResetHUD;
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();

            // If not in development mode
            if (PunSingleton<SceneControl>.Instance != null)
            {
                PunSingleton<SceneControl>.Instance.OnMatchEnd -= ResetHUD;
                PunSingleton<SceneControl>.Instance.OnMatchReset -= ResetHUD;
            }
        }

        private void Awake()
        {
            m_trackPosition = transform.position;
            m_startRotation = transform.rotation;
            // Starts with the notification panel hidden.
            m_notificationParent.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Hides the end panel and clears IsEndMenuActive before any match event arrives.
            SetEndMenuActive(false, true);
            ResetColor();
        }

        private void LateUpdate()
        {
            PlayerControl player = PlayerManager.Instance.LocalPlayer;
            // While the local player stands on an elevator tile, the anchor follows that tile's
            // position. The null-conditional check also covers a missing local player.
            if (player?.Movement.m_onElevatorTile == true)
                SetTrackPosition(PlayerManager.Instance.LocalPlayer.Movement.GetCurrentTile().transform.position);

            transform.position = m_trackPosition;
            transform.rotation = m_startRotation;
        }

        public string GetNotificationTerm()
        {
            return m_notificationLocalize.Term;
        }

        public void ResetColor()
        {
            // Collects the child TextMeshPro components into the cache on first use, then tints
            // each one with m_hudColor.
            if (m_textComponents.IsNullOrEmpty())
            {
                m_textComponents = new List<TextMeshPro>();
                m_textComponents.AddRange(GetComponentsInChildren<TextMeshPro>());
            }

            foreach (var txt in m_textComponents)
                txt.color = m_hudColor;
        }

        // Keep the position of the HUD within the arena
        public void SetTrackPosition(Vector3 position)
        {
            m_trackPosition = position;
        }

        public void ResetHUD()
        {
            // HUD
            ToggleMenuActive(false);
            ToggleButtonParentActive(false);

            SetEndMenuActive(false, true);
        }

        public void DisableNotification(bool force = false)
        {
            // Only a timed notification started by ShowNotification can be cancelled here. During
            // a countdown it is kept unless force is set.
            if (m_notificationCoroutine == null)
                return;

            if (CountdownHandler.Instance.IsCountdownActive && !force)
                return;

            StopCoroutine(m_notificationCoroutine);
            ResetNotification();
        }

        public void ShowNotification(string term, string paramName = null, string paramValue = null, float time = 5f, float delay = 0.01f)
        {
            if (IsEndMenuActive)
                return;

            // Only one timed notification runs at a time, so a new call cancels the previous
            // timer.
            if (m_notificationCoroutine != null)
                StopCoroutine(m_notificationCoroutine);

            // The localization parameter is set only when a name is given.
            if (!string.IsNullOrEmpty(paramName))
                m_notificationParams.SetParameterValue(paramName, paramValue, true);

            // Hides the end-menu buttons, clears the term and closes the pause menu before showing
            // the new term.
            ToggleButtonParentActive(false);
            SetNotificationTerm(null);
            ToggleMenuActive(false);

            // A non-negative time shows the term after delay and hides it after time seconds; a
            // negative time shows it at once with no timeout. Example: EnableAwaitOpponent waits
            // 0.5 s, then shows the term for 5 s.
            if (time >= 0)
                m_notificationCoroutine = StartCoroutine(ActivateNotification(term, time, delay));
            else
                SetNotificationActive(term);
        }

        public void SetNotificationTerm(string term)
        {
            m_notificationLocalize.SetTerm(term);
        }

        public void UpdateNotificationMessage(string paramsName, string parameter, bool keepActive)
        {
            if (IsEndMenuActive)
                return;

            m_notificationParams.SetParameterValue(paramsName, parameter, true);

            // keepActive only reactivates the panel; it does not restart any timer.
            if (keepActive)
                SetNotificationActive(true);
        }

        public void UpdateNotificationTransform(PlayerControl player)
        {
            // Places the panel at the aim's forward point, oriented along the line from the camera
            // pivot to that point.
            Vector3 fwd = player.Aim.GetForwardPoint(1.2f, 1.5f, false);
            Quaternion rot = Quaternion.LookRotation(fwd - player.CameraPivotTransform.position);

            UpdateNotificationTransform(fwd, rot);
        }

        public void UpdateNotificationTransform(Vector3 pos, Quaternion rot)
        {
            // First person, pos to place, rotation to show towards player
            m_notificationParent.position = pos;
            m_notificationParent.rotation = rot;
        }

        private IEnumerator ActivateNotification(string term, float time, float delay)
        {
            yield return new WaitForSeconds(delay);

            SetNotificationActive(term);

            // Wait until it's time to stop the notification
            yield return new WaitForSeconds(time);

            ResetNotification();
            // Clearing the handle marks that no timed notification is running, so a later
            // DisableNotification returns early.
            m_notificationCoroutine = null;
        }

        private void SetNotificationActive(string term)
        {
            SetNotificationActive(true);
            SetNotificationTerm(term);

            // Uses the local player's aim and camera pivot, placing the panel the same way as
            // UpdateNotificationTransform(PlayerControl).
            PlayerControl player = PlayerManager.Instance.LocalPlayer;

            Vector3 fwd = player.Aim.GetForwardPoint(1.2f, 1.5f, false);
            Quaternion rot = Quaternion.LookRotation(fwd - player.CameraPivotTransform.position);

            UpdateNotificationTransform(fwd, rot);
        }

        public void SetNotificationActive(bool enable)
        {
            m_notificationParent.gameObject.SetActive(enable);
        }

        private void ResetNotification()
        {
            SetNotificationActive(false);
            SetNotificationTerm(null);
        }

        public Transform GetMenuTransform()
        {
            return m_menu.transform;
        }

        public void EnableAwaitOpponent()
        {
            // Passing an empty parameter name skips the parameter update.
            ShowNotification("HUD/Notification/Waiting", string.Empty, string.Empty, 5, 0.5f);
        }

        private IEnumerator DelayedEndMenuPopup(Enums.EndState endState)
        {
            // Hides the end-menu buttons and shows them again 3 s later.
            ToggleButtonParentActive(false);

            var wait = new WaitForSeconds(3);

            yield return wait;

            ToggleButtonParentActive(true);
        }

        private void ToggleButtonParentActive(bool active)
        {
            m_endMenuBtnParent.SetActive(active);
        }

        public void ToggleMenuActive(bool enable)
        {
            // Do not disable the notification during the countdown.
            if (!CountdownHandler.Instance.IsCountdownActive)
                ResetNotification();

            m_menu.ToggleMenu(enable);
        }

        public void ToggleOptionsActive(bool enable)
        {
            m_menu.ToggleOptions(enable);
        }

        /// <summary>
        /// Private overload that shows or hides the shared panel as the end panel; pos and rot are
        /// applied only when enabling.
        /// </summary>
        private void SetEndMenuActive(bool enable, bool includeBtns, Vector3 pos = default(Vector3), Quaternion rot = default(Quaternion))
        {
            IsEndMenuActive = enable;

            m_notificationParent.gameObject.SetActive(enable);

            if (enable)
            {
                m_notificationParent.position = pos;
                m_notificationParent.rotation = rot;
            }
        }

        public void SetEndMenuActive(bool enable, Enums.EndState endState)
        {
            // Cancels every coroutine, including the notification timer and any pending button
            // popup, and clears the notification before choosing what to show for the state.
            StopAllCoroutines();
            m_notificationCoroutine = null;
            ToggleMenuActive(false);
            ResetNotification();
            State = endState;

            switch (endState)
            {
                case Enums.EndState.ConnectionLostClient:
                case Enums.EndState.ConnectionLostServer:
                    // Both connection-lost states and Lost force a 0.2 s black tint to 0.6 alpha
                    // and set the end message term, or clear it when disabling. Their buttons then
                    // appear 3 s later through DelayedEndMenuPopup.
                    FadeHandler.Instance.FadeOut(0.2f, 0.6f, Color.black, true);
                    string term = endState == Enums.EndState.ConnectionLostClient ? "ConnectionClientMsg" : "ConnectionServerMsg";

                    m_notificationLocalize.SetTerm(enable ? "HUD/EndState/" + term : null);
                    DisableNotification();
                    StartCoroutine(DelayedEndMenuPopup(endState));
                    break;
                case Enums.EndState.Lost:
                    FadeHandler.Instance.FadeOut(0.2f, 0.6f, Color.black, true);
                    m_notificationLocalize.SetTerm(enable ? "HUD/EndState/WinLoseMsg" : null);
                    DisableNotification();
                    StartCoroutine(DelayedEndMenuPopup(endState));
                    break;
                case Enums.EndState.Close:
                    // Close only hides the end panel. States not listed skip straight to the
                    // shared code below.
                    SetEndMenuActive(enable, false);
                    break;
            }

            // When enabling, UpdatePosition places the panel in front of the local player and sets
            // IsEndMenuActive through the private overload.
            if (enable)
            {
                // Disable all of the spell control panels in the arena
                InteractObject.SetIObjsActive(typeof(ControlsImg), false);

                // Disable the notification in case it is active.
                DisableNotification();

                // Hide the ui of the player when the player is currently blinking.
                if (PlayerManager.Instance.LocalPlayer.Wielder.Teleport.IsTeleporting)
                {
                    // Both branches reposition the panel; while teleporting, the wand UI is also
                    // hidden.
                    UpdatePosition();
                    PlayerManager.Instance.LocalPlayer.Wand.UI.TryHideUI();
                }
                else
                    UpdatePosition();
            }
        }

        public void UpdatePosition()
        {
            // Without a local player the end panel is not shown.
            if (PlayerManager.Instance.LocalPlayer == null)
                return;

            PlayerControl player = PlayerManager.Instance.LocalPlayer;

            Vector3 fwd = player.Aim.GetForwardPoint(1.2f, 1.5f, false);
            // Same placement as notifications, but with a normalized direction.
            Quaternion rot = Quaternion.LookRotation((fwd - player.CameraPivotTransform.position).normalized);

            SetEndMenuActive(true, true, fwd, rot);
        }

        public void LeaveArena(bool quitGame)
        {
            // Does nothing outside a scene that has a SceneControl.
            if (PunSingleton<SceneControl>.Instance == null)
                return;

            // Disable notifications/menus/indicators
            ToggleMenuActive(false);
            ResetHUD();
            PunSingleton<SceneControl>.Instance.OpponentLeft();

            // Leaving counts as mid-match when the match has started and is not over. That flag
            // and quitGame are passed to GameControl.LeaveGame.
            bool playerLeavesDuringMatch = PunSingleton<SceneControl>.Instance.MatchStarted && !PunSingleton<SceneControl>.Instance.GameOver;
            GameControl.Instance.LeaveGame(0.1f, playerLeavesDuringMatch, quitGame);
        }
    }
}
