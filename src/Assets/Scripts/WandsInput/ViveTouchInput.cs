/*
 * Turns HTC Vive controller button and touchpad events into calls on an input listener, with one
 * hand acting as primary and the other as secondary. BindActions registers 21 callbacks with
 * ViveInput and keeps them in an array so that UnbindActions can remove the very same delegates.
 * Button callbacks go through ButtonAction and touchpad callbacks go through AxisAction. Both drop
 * input while no player control is found or its wands input manager is locked. Touchpad positions
 * become directional states, and a per-hand history decides when a Down or Up edge is reported.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using HTC.UnityPlugin.Vive;
using System;
using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class ViveTouchInput : IPlatformInput
    {
        /// <summary>
        /// The hand whose trigger, grip and pad drive the primary actions; its menu button opens
        /// the menu, while the other hand's menu button recenters.
        /// </summary>
        readonly HandRole m_primaryController;
        readonly HandRole m_secondaryController;

        IInputListener m_listener;
        PlayerControl m_playerControl;

        /// <summary>
        /// Last touchpad state reported for each hand, indexed by the hand's HandRole integer
        /// value, so GetAxisInputState can tell a newly touched direction from a held one.
        /// </summary>
        readonly InputState[] PrevAxis = new InputState[2];

        private const ControllerButton PrimaryButton = ControllerButton.Trigger;
        /// <summary>
        /// Point and teleport share the grip, so one grip event reaches both OnPointTriggerInput
        /// and OnTeleportInput through ButtonAction.
        /// </summary>
        private const ControllerButton PointButton = ControllerButton.Grip;
        private const ControllerButton TeleportButton = ControllerButton.Grip;
        private const ControllerButton MenuButton = ControllerButton.Menu;
        private const ControllerButton PadButton = ControllerButton.PadTouch;

        /// <summary>
        /// One slot per registered callback, in the order BindActions fills them; UnbindActions
        /// removes by the same indices, so both lists must change together, and each bind should be
        /// undone before the next one overwrites the slots.
        /// </summary>
        Action[] m_inputActions = new Action[21];

        public ViveTouchInput(HandRole primaryController)
        {
            // Any value other than RightHand makes the left hand primary, and the secondary hand
            // is always the opposite one.
            if (primaryController == HandRole.RightHand)
            {
                m_primaryController = HandRole.RightHand;
                m_secondaryController = HandRole.LeftHand;
            }
            else
            {
                m_primaryController = HandRole.LeftHand;
                m_secondaryController = HandRole.RightHand;
            }
        }

        public bool IsCorrectInputSystem
        {
            // True while at least one hand's pose is connected; WandsInputManager.Update builds a
            // new input controller once this turns false.
            get { return VivePose.IsConnected(HandRole.LeftHand) || VivePose.IsConnected(HandRole.RightHand); }
        }

        public AimInput Aim
        {
            get { return m_primaryController == HandRole.RightHand ? AimInput.RightHand : AimInput.LeftHand; }
        }

        public WandInput WandInput
        {
            // Always reports stick input, whichever hand is primary.
            get { return WandInput.Stick; }
        }

        public void BindActions(IInputListener listener)
        {
            m_listener = listener;

            // The player control is resolved once, at bind time: the workshop instance when in the
            // workshop, else the EULA controller's player control if one exists, else the local
            // player. Later input is dropped while it is null.
            m_playerControl = GameControl.InWorkshop
                                  ? PlayerControl.InstanceInWorkshop
                                  : EulaController.Instance != null
                                        ? EulaController.Instance.PlayerControl
                                        : PlayerManager.Instance.LocalPlayer;

            //Primary Trigger

            m_inputActions[0] = () => ButtonAction(InputState.Down, PrimaryButton);
            // Each lambda is kept in the array because UnbindActions needs the same delegate
            // instance to remove it; a freshly written lambda would be a different delegate.
            ViveInput.AddPressDown(m_primaryController, PrimaryButton, m_inputActions[0]);

            m_inputActions[1] = () => ButtonAction(InputState.Hold, PrimaryButton);
            ViveInput.AddPress(m_primaryController, PrimaryButton, m_inputActions[1]);

            m_inputActions[2] = () => ButtonAction(InputState.Up, PrimaryButton);
            ViveInput.AddPressUp(m_primaryController, PrimaryButton, m_inputActions[2]);

            //Point Trigger

            m_inputActions[3] = () => ButtonAction(InputState.Down, PointButton);
            ViveInput.AddPressDown(m_primaryController, PointButton, m_inputActions[3]);

            m_inputActions[4] = () => ButtonAction(InputState.Hold, PointButton);
            ViveInput.AddPress(m_primaryController, PointButton, m_inputActions[4]);

            m_inputActions[5] = () => ButtonAction(InputState.Up, PointButton);
            ViveInput.AddPressUp(m_primaryController, PointButton, m_inputActions[5]);

            //Teleport Rocket

            m_inputActions[6] = () => { if (TeleportButton != PointButton) ButtonAction(InputState.Down, TeleportButton); };
            ViveInput.AddPressDown(m_primaryController, TeleportButton, m_inputActions[6]);

            m_inputActions[7] = () => { if (TeleportButton != PointButton) ButtonAction(InputState.Hold, TeleportButton); };
            ViveInput.AddPress(m_primaryController, TeleportButton, m_inputActions[7]);

            m_inputActions[8] = () => { if (TeleportButton != PointButton) ButtonAction(InputState.Up, TeleportButton); };
            ViveInput.AddPressUp(m_primaryController, TeleportButton, m_inputActions[8]);

            //Menu Button

            m_inputActions[9] = () => ButtonAction(InputState.Down, MenuButton, m_primaryController);
            ViveInput.AddPressDown(m_primaryController, MenuButton, m_inputActions[9]);

            m_inputActions[10] = () => ButtonAction(InputState.Hold, MenuButton, m_primaryController);
            ViveInput.AddPress(m_primaryController, MenuButton, m_inputActions[10]);

            m_inputActions[11] = () => ButtonAction(InputState.Up, MenuButton, m_primaryController);
            ViveInput.AddPressUp(m_primaryController, MenuButton, m_inputActions[11]);

            m_inputActions[12] = () => ButtonAction(InputState.Down, MenuButton, m_secondaryController);
            ViveInput.AddPressDown(m_secondaryController, MenuButton, m_inputActions[12]);

            m_inputActions[13] = () => ButtonAction(InputState.Hold, MenuButton, m_secondaryController);
            ViveInput.AddPress(m_secondaryController, MenuButton, m_inputActions[13]);

            m_inputActions[14] = () => ButtonAction(InputState.Up, MenuButton, m_secondaryController);
            ViveInput.AddPressUp(m_secondaryController, MenuButton, m_inputActions[14]);

            //Pad Primary

            m_inputActions[15] = () => AxisAction(m_primaryController);
            ViveInput.AddPressDown(m_primaryController, PadButton, m_inputActions[15]);

            m_inputActions[16] = () => AxisAction(m_primaryController);
            ViveInput.AddPress(m_primaryController, PadButton, m_inputActions[16]);

            m_inputActions[17] = () => AxisAction(m_primaryController);
            ViveInput.AddPressUp(m_primaryController, PadButton, m_inputActions[17]);

            //Pad Secondary

            m_inputActions[18] = () => AxisAction(m_secondaryController);
            ViveInput.AddPressDown(m_secondaryController, PadButton, m_inputActions[18]);

            m_inputActions[19] = () => AxisAction(m_secondaryController);
            ViveInput.AddPress(m_secondaryController, PadButton, m_inputActions[19]);

            m_inputActions[20] = () => AxisAction(m_secondaryController);
            ViveInput.AddPressUp(m_secondaryController, PadButton, m_inputActions[20]);
        }

        /// <summary>
        /// Removes all 21 callbacks using the delegates that BindActions stored, each with the same
        /// hand, button and event kind it was added with.
        /// </summary>
        public void UnbindActions(IInputListener listener)
        {
            ViveInput.RemovePressDown(m_primaryController, PrimaryButton, m_inputActions[0]);
            ViveInput.RemovePress(m_primaryController, PrimaryButton, m_inputActions[1]);
            ViveInput.RemovePressUp(m_primaryController, PrimaryButton, m_inputActions[2]);

            ViveInput.RemovePressDown(m_primaryController, PointButton, m_inputActions[3]);
            ViveInput.RemovePress(m_primaryController, PointButton, m_inputActions[4]);
            ViveInput.RemovePressUp(m_primaryController, PointButton, m_inputActions[5]);

            ViveInput.RemovePressDown(m_primaryController, TeleportButton, m_inputActions[6]);
            ViveInput.RemovePress(m_primaryController, TeleportButton, m_inputActions[7]);
            ViveInput.RemovePressUp(m_primaryController, TeleportButton, m_inputActions[8]);

            ViveInput.RemovePressDown(m_primaryController, MenuButton, m_inputActions[9]);
            ViveInput.RemovePress(m_primaryController, MenuButton, m_inputActions[10]);
            ViveInput.RemovePressUp(m_primaryController, MenuButton, m_inputActions[11]);

            ViveInput.RemovePressDown(m_secondaryController, MenuButton, m_inputActions[12]);
            ViveInput.RemovePress(m_secondaryController, MenuButton, m_inputActions[13]);
            ViveInput.RemovePressUp(m_secondaryController, MenuButton, m_inputActions[14]);

            ViveInput.RemovePressDown(m_primaryController, PadButton, m_inputActions[15]);
            ViveInput.RemovePress(m_primaryController, PadButton, m_inputActions[16]);
            ViveInput.RemovePressUp(m_primaryController, PadButton, m_inputActions[17]);

            ViveInput.RemovePressDown(m_secondaryController, PadButton, m_inputActions[18]);
            ViveInput.RemovePress(m_secondaryController, PadButton, m_inputActions[19]);
            ViveInput.RemovePressUp(m_secondaryController, PadButton, m_inputActions[20]);
        }

        /// <summary>
        /// The hand argument matters only for the menu button; the other buttons keep the LeftHand
        /// default. Events are dropped without any listener call while the player control is
        /// missing or input is locked.
        /// </summary>
        void ButtonAction(InputState inputState, ControllerButton controllerButton, HandRole hand = HandRole.LeftHand)
        {
            if (m_playerControl == null || m_playerControl.WandsInputManager.InputLocked)
                return;

            switch (controllerButton)
            {
                case ControllerButton.Trigger:
                    m_listener.OnPrimaryInput(inputState);
                    break;
                // A single grip event produces both a point call and a teleport call with the same
                // state.
                case ControllerButton.Grip:
                    m_listener.OnPointTriggerInput(inputState);
                    m_listener.OnTeleportInput(inputState);
                    break;
                case ControllerButton.Menu:
                    // The menu button on the primary hand opens the menu; on the other hand it
                    // recenters.
                    if (hand == m_primaryController)
                        m_listener.OnMenuInput(inputState);
                    else
                        m_listener.OnRecenterInput(inputState);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// While input is locked, the stored pad history is left untouched, so the first event
        /// after unlocking is compared against the state from before the lock.
        /// </summary>
        private void AxisAction(HandRole hand)
        {
            if (m_playerControl == null || m_playerControl.WandsInputManager.InputLocked)
                return;

            // Each hand keeps its own history, so both pads report directions independently.
            InputState axisInputState = GetAxisInputState(hand, PrevAxis[(int)hand]);
            PrevAxis[(int)hand] = axisInputState;
            if (hand == m_primaryController)
                m_listener.OnPrimaryAxisInput(axisInputState);
            else
                m_listener.OnSecondaryAxisInput(axisInputState);
        }

        /// <summary>
        /// Maps the pad touch vector to one direction using a 0.5 threshold, testing x before y, so
        /// a touch at (0.6, 0.7) counts as right rather than up. Down is added only when the
        /// direction differs from the last one: a touch at x = 0.8 first gives AxisRight with Down,
        /// then plain AxisRight on later calls.
        /// </summary>
        private InputState GetAxisInputState(HandRole hand, InputState prevState)
        {
            var padAxis = ViveInput.GetPadTouchVector(hand);
            if (padAxis.x > 0.5f)
            {
                var state = InputState.AxisRight;
                if (!prevState.ContainsFlag(InputState.AxisRight))
                    state |= InputState.Down;
                return state;
            }
            else if (padAxis.x < -0.5f)
            {
                var state = InputState.AxisLeft;
                if (!prevState.ContainsFlag(InputState.AxisLeft))
                    state |= InputState.Down;
                return state;
            }
            else if (padAxis.y > 0.5f)
            {
                var state = InputState.AxisUp;
                if (!prevState.ContainsFlag(InputState.AxisUp))
                    state |= InputState.Down;
                return state;
            }
            else if (padAxis.y < -0.5f)
            {
                var state = InputState.AxisDown;
                if (!prevState.ContainsFlag(InputState.AxisDown))
                    state |= InputState.Down;
                return state;
            }
            else if (prevState != InputState.None && prevState != InputState.Up)
            {
                return InputState.Up;
            }
            return InputState.None;
        }

        /// <summary>
        /// Nothing is polled here; all input arrives through the callbacks registered in
        /// BindActions.
        /// </summary>
        public void Update()
        {
        }
    }
}
