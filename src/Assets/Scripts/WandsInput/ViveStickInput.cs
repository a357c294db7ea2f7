/*
 * Translates input from a pair of handheld controllers into the calls of an IInputListener, with
 * one hand acting as primary and the other as secondary. BindActions registers closures with the
 * controller input library for each button and pad-touch phase and keeps them so UnbindActions can
 * remove the same delegate instances. Button presses go through ButtonAction to the listener. Pad
 * touches go through AxisAction, which keeps a short per-hand queue of touch positions and turns
 * the movement across that window into a swipe direction. Every callback checks the chosen
 * PlayerControl's input lock first, so locking takes effect without rebinding.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Player;
using HTC.UnityPlugin.Vive;
using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class ViveStickInput : IPlatformInput
    {
        private const ControllerButton PrimaryButton = ControllerButton.Trigger;
        private const ControllerButton PointButton = ControllerButton.Grip;
        private const ControllerButton TeleportButton = ControllerButton.Grip;
        private const ControllerButton MenuButton = ControllerButton.Menu;
        private const ControllerButton PadButton = ControllerButton.PadTouch;

        /// <summary>
        /// Largest number of pad samples kept per hand; once exceeded, the swipe is measured from
        /// the sample this many updates back rather than from the touch-down point.
        /// </summary>
        private const int MaxSwipePoints = 20;
        private const float MinSwipeCenterOffset = 0.1f;
        private const float MinSwipeDistance = 0.4f;
        /// <summary>
        /// Squared so GetSwipeState can compare against sqrMagnitude without a square root; 0.4
        /// squared is 0.16.
        /// </summary>
        private const float MinSwipeDistanceSqr = MinSwipeDistance * MinSwipeDistance;
        private readonly HandRole m_primaryController;
        private readonly HandRole m_secondaryController;
        /// <summary>
        /// Extra swipe callback that receives the direction and the movement length; it is set only
        /// when a EulaController exists at bind time and is cleared on unbind.
        /// </summary>
        private Action<InputState, float> m_eulaSwipeAction;

        private IInputListener m_listener;
        private PlayerControl m_playerControl;
        /// <summary>
        /// Two slots each, one per hand, indexed by the hand role cast to int.
        /// </summary>
        private InputState[] m_previousSwipeState = new InputState[2];
        private Queue<Vector2>[] m_swipePoints = new Queue<Vector2>[2];
        /// <summary>
        /// Holds every registered closure, one per button and phase, so that UnbindActions can pass
        /// the identical delegate back; a freshly written lambda would not match the registered
        /// one.
        /// </summary>
        private Action[] m_inputActions = new Action[21];

        public ViveStickInput(HandRole primaryController)
        {
            // Any role other than RightHand, including an unexpected value, makes the left hand
            // primary and the right hand secondary.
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

            m_swipePoints[0] = new Queue<Vector2>();
            m_swipePoints[1] = new Queue<Vector2>();
        }

        /// <summary>
        /// True when either hand is connected, not only the primary one.
        /// </summary>
        public bool IsCorrectInputSystem => VivePose.IsConnected(HandRole.LeftHand) || VivePose.IsConnected(HandRole.RightHand);
        public AimInput Aim => m_primaryController == HandRole.LeftHand ? AimInput.LeftHand : AimInput.RightHand;
        public WandInput WandInput => WandInput.Stick;

        public void BindActions(IInputListener listener)
        {
            m_listener = listener;

            // Picks whose input lock gates every callback: the workshop instance inside the
            // workshop, otherwise the EULA controller's PlayerControl if one exists, otherwise the
            // local player. It is resolved once here, so a change of context needs a rebind.
            m_playerControl = GameControl.InWorkshop ? PlayerControl.InstanceInWorkshop :
                MonoSingleton<EulaController>.Instance != null ? MonoSingleton<EulaController>.Instance.PlayerControl : PlayerManager.Instance.LocalPlayer;

            // Trigger
            m_inputActions[0] = () => ButtonAction(InputState.Down, ControllerButton.Trigger);
            ViveInput.AddPressDown(m_primaryController, ControllerButton.Trigger, m_inputActions[0]);

            m_inputActions[1] = () => ButtonAction(InputState.Hold, ControllerButton.Trigger);
            ViveInput.AddPress(m_primaryController, ControllerButton.Trigger, m_inputActions[1]);

            m_inputActions[2] = () => ButtonAction(InputState.Up, ControllerButton.Trigger);
            ViveInput.AddPressUp(m_primaryController, ControllerButton.Trigger, m_inputActions[2]);

            // Point
            m_inputActions[3] = () => ButtonAction(InputState.Down, ControllerButton.Grip);
            ViveInput.AddPressDown(m_primaryController, ControllerButton.Grip, m_inputActions[3]);

            m_inputActions[4] = () => ButtonAction(InputState.Hold, ControllerButton.Grip);
            ViveInput.AddPress(m_primaryController, ControllerButton.Grip, m_inputActions[4]);

            m_inputActions[5] = () => ButtonAction(InputState.Up, ControllerButton.Grip);
            ViveInput.AddPressUp(m_primaryController, ControllerButton.Grip, m_inputActions[5]);

            // Teleport
            m_inputActions[6] = () => { if (m_playerControl != null && !m_playerControl.WandsInputManager.InputLocked) m_listener.OnTeleportInput(InputState.Down); };
            ViveInput.AddPressDown(m_primaryController, ControllerButton.Grip, m_inputActions[6]);

            m_inputActions[7] = () => { if (m_playerControl != null && !m_playerControl.WandsInputManager.InputLocked) m_listener.OnTeleportInput(InputState.Hold); };
            ViveInput.AddPress(m_primaryController, ControllerButton.Grip, m_inputActions[7]);

            m_inputActions[8] = () => { if (m_playerControl != null && !m_playerControl.WandsInputManager.InputLocked) m_listener.OnTeleportInput(InputState.Up); };
            ViveInput.AddPressUp(m_primaryController, ControllerButton.Grip, m_inputActions[8]);

            // Menu
            m_inputActions[9] = () => ButtonAction(InputState.Down, ControllerButton.Menu, m_primaryController);
            ViveInput.AddPressDown(m_primaryController, ControllerButton.Menu, m_inputActions[9]);

            m_inputActions[10] = () => ButtonAction(InputState.Hold, ControllerButton.Menu, m_primaryController);
            ViveInput.AddPress(m_primaryController, ControllerButton.Menu, m_inputActions[10]);

            m_inputActions[11] = () => ButtonAction(InputState.Up, ControllerButton.Menu, m_primaryController);
            ViveInput.AddPressUp(m_primaryController, ControllerButton.Menu, m_inputActions[11]);

            // Recenter
            m_inputActions[12] = () => ButtonAction(InputState.Down, ControllerButton.Menu, m_secondaryController);
            ViveInput.AddPressDown(m_secondaryController, ControllerButton.Menu, m_inputActions[12]);

            m_inputActions[13] = () => ButtonAction(InputState.Hold, ControllerButton.Menu, m_secondaryController);
            ViveInput.AddPress(m_secondaryController, ControllerButton.Menu, m_inputActions[13]);

            m_inputActions[14] = () => ButtonAction(InputState.Up, ControllerButton.Menu, m_secondaryController);
            ViveInput.AddPressUp(m_secondaryController, ControllerButton.Menu, m_inputActions[14]);

            // Primary Axis
            m_inputActions[15] = () => AxisAction(m_primaryController, InputState.Down);
            ViveInput.AddPressDown(m_primaryController, ControllerButton.PadTouch, m_inputActions[15]);

            m_inputActions[16] = () => AxisAction(m_primaryController, InputState.Hold);
            ViveInput.AddPress(m_primaryController, ControllerButton.PadTouch, m_inputActions[16]);

            m_inputActions[17] = () => AxisAction(m_primaryController, InputState.Up);
            ViveInput.AddPressUp(m_primaryController, ControllerButton.PadTouch, m_inputActions[17]);

            // Secondary Axis
            m_inputActions[18] = () => AxisAction(m_secondaryController, InputState.Down);
            ViveInput.AddPressDown(m_secondaryController, ControllerButton.PadTouch, m_inputActions[18]);

            m_inputActions[19] = () => AxisAction(m_secondaryController, InputState.Hold);
            ViveInput.AddPress(m_secondaryController, ControllerButton.PadTouch, m_inputActions[19]);

            m_inputActions[20] = () => AxisAction(m_secondaryController, InputState.Up);
            ViveInput.AddPressUp(m_secondaryController, ControllerButton.PadTouch, m_inputActions[20]);

            // Checked at bind time only; a EulaController created later does not get the swipe
            // callback until the next bind.
            if (MonoSingleton<EulaController>.Instance != null)
            {
                m_eulaSwipeAction = listener.OnSwipeInput;
            }
        }

        /// <summary>
        /// Removes each closure from the same hand and button it was registered on; the listener
        /// argument is not used, and the removal depends on BindActions having filled every slot of
        /// m_inputActions.
        /// </summary>
        public void UnbindActions(IInputListener listener)
        {
            // Primary
            ViveInput.RemovePressDown(m_primaryController, ControllerButton.Trigger, m_inputActions[0]);
            ViveInput.RemovePress(m_primaryController, ControllerButton.Trigger, m_inputActions[1]);
            ViveInput.RemovePressUp(m_primaryController, ControllerButton.Trigger, m_inputActions[2]);

            ViveInput.RemovePressDown(m_primaryController, ControllerButton.Grip, m_inputActions[3]);
            ViveInput.RemovePress(m_primaryController, ControllerButton.Grip, m_inputActions[4]);
            ViveInput.RemovePressUp(m_primaryController, ControllerButton.Grip, m_inputActions[5]);

            ViveInput.RemovePressDown(m_primaryController, ControllerButton.Grip, m_inputActions[6]);
            ViveInput.RemovePress(m_primaryController, ControllerButton.Grip, m_inputActions[7]);
            ViveInput.RemovePressUp(m_primaryController, ControllerButton.Grip, m_inputActions[8]);

            ViveInput.RemovePressDown(m_primaryController, ControllerButton.Menu, m_inputActions[9]);
            ViveInput.RemovePress(m_primaryController, ControllerButton.Menu, m_inputActions[10]);
            ViveInput.RemovePressUp(m_primaryController, ControllerButton.Menu, m_inputActions[11]);

            // Secondary
            ViveInput.RemovePressDown(m_secondaryController, ControllerButton.Menu, m_inputActions[12]);
            ViveInput.RemovePress(m_secondaryController, ControllerButton.Menu, m_inputActions[13]);
            ViveInput.RemovePressUp(m_secondaryController, ControllerButton.Menu, m_inputActions[14]);

            ViveInput.RemovePressDown(m_primaryController, ControllerButton.PadTouch, m_inputActions[15]);
            ViveInput.RemovePress(m_primaryController, ControllerButton.PadTouch, m_inputActions[16]);
            ViveInput.RemovePressUp(m_primaryController, ControllerButton.PadTouch, m_inputActions[17]);

            ViveInput.RemovePressDown(m_secondaryController, ControllerButton.PadTouch, m_inputActions[18]);
            ViveInput.RemovePress(m_secondaryController, ControllerButton.PadTouch, m_inputActions[19]);
            ViveInput.RemovePressUp(m_secondaryController, ControllerButton.PadTouch, m_inputActions[20]);

            m_eulaSwipeAction = null;
        }

        /// <summary>
        /// The default hand only matters for Menu; Trigger and Grip ignore it and always report as
        /// primary-hand inputs.
        /// </summary>
        private void ButtonAction(InputState inputState, ControllerButton controllerButton, HandRole hand = HandRole.LeftHand)
        {
            // Returns before dispatching anything when no player is resolved or its input is
            // locked, so the listener never sees that phase at all.
            if(m_playerControl == null || m_playerControl.WandsInputManager.InputLocked)
            {
                return;
            }

            switch (controllerButton)
            {
                case ControllerButton.Trigger:
                {
                    m_listener.OnPrimaryInput(inputState);
                    break;
                }

                case ControllerButton.Grip:
                {
                    m_listener.OnPointTriggerInput(inputState);
                    break;
                }

                case ControllerButton.Menu:
                {
                    // Menu on the primary hand opens the menu; on the secondary hand the same
                    // button recenters.
                    if (hand == m_primaryController)
                    {
                        m_listener.OnMenuInput(inputState);
                    }
                    else
                    {
                        m_listener.OnRecenterInput(inputState);
                    }

                    break;
                }
            }
        }

        private void AxisAction(HandRole hand, InputState inputState)
        {
            if (m_playerControl == null || m_playerControl.WandsInputManager.InputLocked)
            {
                return;
            }

            // InputState values outside Down, Hold and Up fall through and do nothing.
            switch (inputState)
            {
                case InputState.Down:
                {
                    AxisDown(hand);
                    break;
                }

                case InputState.Hold:
                {
                    AxisHold(hand);
                    break;
                }

                case InputState.Up:
                {
                    AxisUp(hand, inputState);
                    break;
                }
            }
        }

        private void AxisDown(HandRole hand)
        {
            // The per-hand arrays have two slots, so this indexing relies on the hand role's
            // numeric value being 0 or 1.
            int controllerIndex = (int) hand;

            // Clearing on touch-down drops samples from the previous touch, so a new swipe always
            // starts at the first point of the new contact.
            m_swipePoints[controllerIndex].Clear();
            m_swipePoints[controllerIndex].Enqueue(ViveInput.GetPadTouchVector(hand));
        }

        private void AxisHold(HandRole hand)
        {
            int controllerIndex = (int) hand;
            InputState swipeState;
            Vector2 currentPoint = ViveInput.GetPadTouchVector(hand);
            
            m_swipePoints[controllerIndex].Enqueue(currentPoint);

            Vector2 swipeStartPoint;

            // With the new point added, the queue can hold 21 samples; dequeuing brings it back to
            // 20 and uses the dropped oldest sample as the start. Until then Peek keeps the
            // touch-down point as the start, so early swipes are measured from the first contact.
            if (m_swipePoints[controllerIndex].Count > MaxSwipePoints)
            {
                swipeStartPoint = m_swipePoints[controllerIndex].Dequeue();
            }
            else
            {
                swipeStartPoint = m_swipePoints[controllerIndex].Peek();
            }

            // Called on every hold update, so a swipe that stays past the threshold is reported
            // again on each frame it persists.
            swipeState = GetSwipeState(currentPoint, swipeStartPoint, hand);
            if (hand == m_primaryController)
            {
                m_listener.OnPrimaryAxisInput(swipeState);
            }
            else
            {
                // The Down flag is masked off for the secondary hand, so it gets only the
                // direction; a None result stays None.
                m_listener.OnSecondaryAxisInput(swipeState & ~InputState.Down);
            }
        }

        /// <summary>
        /// Releasing the pad sends Up with no direction, whether or not a swipe was reported during
        /// the hold.
        /// </summary>
        private void AxisUp(HandRole hand, InputState inputState)
        {
            if (hand == m_primaryController)
            {
                m_listener.OnPrimaryAxisInput(inputState);
            }
            else
            {
                m_listener.OnSecondaryAxisInput(inputState);
            }
        }

        /// <summary>
        /// Classifies the movement from the start point to the current point. For example, a delta
        /// of (0.5, 0.2) has sqrMagnitude 0.29, which meets the 0.16 threshold; since |x| is at
        /// least |y| and x is positive, it returns AxisRight combined with Down. A delta of (0.3,
        /// 0.1) gives 0.1, which is below 0.16 and returns None, unless a EulaController exists, in
        /// which case the smaller literal threshold lets it through as AxisRight.
        /// </summary>
        private InputState GetSwipeState(Vector2 currentPoint, Vector2 swipeStartPoint, HandRole hand)
        {
            Vector2 currentVelocity = currentPoint - swipeStartPoint;
            int controllerIndex = (int)hand;

            if (currentVelocity.sqrMagnitude >= MinSwipeDistanceSqr || (MonoSingleton<EulaController>.Instance != null && currentVelocity.sqrMagnitude >= 0.0533333351f))
            {
                // Ties where |x| equals |y| count as horizontal.
                if (Mathf.Abs(currentVelocity.x) >= Mathf.Abs(currentVelocity.y))
                {
                    // A horizontal delta with x exactly zero cannot reach here unless y is also
                    // zero, which the threshold already rejects; a non-positive x is reported as
                    // left.
                    if (currentVelocity.x > 0)
                    {
                        m_previousSwipeState[controllerIndex] = InputState.AxisRight;
                        // Fires for either hand, with the length of the movement rather than its
                        // square.
                        m_eulaSwipeAction?.Invoke(m_previousSwipeState[controllerIndex], currentVelocity.magnitude);
                        return m_previousSwipeState[controllerIndex] | InputState.Down;
                    }
                    else
                    {
                        m_previousSwipeState[controllerIndex] = InputState.AxisLeft;
                        m_eulaSwipeAction?.Invoke(m_previousSwipeState[controllerIndex], currentVelocity.magnitude);
                        return m_previousSwipeState[controllerIndex] | InputState.Down;
                    }
                }
                else
                {
                    if (currentVelocity.y > 0)
                    {
                        m_previousSwipeState[controllerIndex] = InputState.AxisUp;
                        m_eulaSwipeAction?.Invoke(m_previousSwipeState[controllerIndex], currentVelocity.magnitude);
                        return m_previousSwipeState[controllerIndex] | InputState.Down;
                    }
                    else
                    {
                        m_previousSwipeState[controllerIndex] = InputState.AxisDown;
                        m_eulaSwipeAction?.Invoke(m_previousSwipeState[controllerIndex], currentVelocity.magnitude);
                        return m_previousSwipeState[controllerIndex] | InputState.Down;
                    }
                }
            }

            // Movement under the threshold, including no movement, reports None and leaves the
            // recorded previous direction unchanged.
            return InputState.None;
        }

        public void Update()
        {
        }
    }
}
