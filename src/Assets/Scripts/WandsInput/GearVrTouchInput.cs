 /*
  * Reads the headset's own touchpad when no gamepad or tracked remote is connected, and turns each
  * touch into a swipe or a press-and-hold. The touch phase comes from OVRInput, while positions
  * come from Unity's Input.mousePosition and are compared with the position at touch-down. Flags
  * set on touch-down limit each touch to at most one swipe callback, start a hold after a short
  * still press, and turn a release near the start position into a tap. BindActions must run before
  * Update, because the stored callbacks are invoked without null checks.
  */
 using System;

using UnityEngine;

using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.WandsInput 
{
    public class GearVrTouchInput : IPlatformInput
    {
        public bool IsCorrectInputSystem
        {
            get
            {
                return 
                    !OVRInput.IsControllerConnected(OVRInput.Controller.Gamepad) &&
                    !OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) &&
                    !OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
            }
        }

        public AimInput Aim 
        {
            get
            {
                return AimInput.Head;
            }
        }

        public WandInput WandInput 
        {
            get
            {
                return WandInput.Point;
            }
        }

        private const OVRInput.Button MenuButton = OVRInput.Button.Back;
        private const OVRInput.Touch PrimaryTouch = OVRInput.Touch.PrimaryTouchpad;

        private Action<InputState> m_menuAction;
        private Action<InputState, float> m_swipeAction;
        private Action<InputState> m_holdAction;

        /// <summary>
        /// Distance in Input.mousePosition pixels from the touch-down point that counts as a swipe;
        /// it is squared for comparison with sqrMagnitude.
        /// </summary>
        private const float MinSwipeMagnitue = 25f;
        private const float MinSwipeMagnitudeSqr = MinSwipeMagnitue * MinSwipeMagnitue;
        private Vector2 m_swipeStartPoint;
        private float m_currentHoldTime;
        private bool m_isHolding = false;
        private bool m_hasSwiped = false;

        public void BindActions(IInputListener listener)
        {
            // Each call replaces the stored callbacks instead of adding to them.
            m_menuAction = listener.OnMenuInput;
            m_swipeAction = listener.OnSwipeInput;
            m_holdAction = listener.OnPrimaryInput;
        }

        public void UnbindActions(IInputListener listener)
        {
        }

        public void Update()
        {
            CheckButtonBindings();
            CheckTouchBindings();
        }

        private void CheckButtonBindings()
        {
            InputState menuState = GetButtonInputState(MenuButton);
            if (menuState != InputState.None)
            {
                m_menuAction(menuState);
            }
        }

        private InputState GetSwipeDirection(Vector2 diff)
        {
            // Ties go to the horizontal axis.
            if (Mathf.Abs(diff.x) >= Mathf.Abs(diff.y))
            {
                if (diff.x > 0)
                {
                    return InputState.AxisRight;
                }
                else
                {
                    return InputState.AxisLeft;
                }
            }
            else
            {
                if (diff.y > 0)
                {
                    return InputState.AxisUp;
                }
                else
                {
                    return InputState.AxisDown;
                }
            }
        }

        private void CheckTouchBindings()
        {
            switch (GetTouchInputState(PrimaryTouch))
            {
                case InputState.Down:
                    // A new touch clears both flags and the hold timer and records the start
                    // position.
                    m_hasSwiped = false;
                    m_isHolding = false;
                    m_currentHoldTime = 0;
                    m_swipeStartPoint = Input.mousePosition;
                    break;
                case InputState.Hold:
                    m_currentHoldTime += Time.deltaTime;

                    Vector2 diff = (Vector2)Input.mousePosition - m_swipeStartPoint;
                    bool minSwipeReached = diff.sqrMagnitude >= MinSwipeMagnitudeSqr;

                    // Fires once per touch, and only if no hold has begun; the swipe carries Up
                    // together with the direction.
                    if (m_isHolding == false && minSwipeReached == true && m_hasSwiped == false)
                    {
                        m_hasSwiped = true;
                        // Strength falls with touch time and grows with distance: after 0.1 s and
                        // 40 units, (1 - 0.05 * 3) / 0.85 = 1.0, times Clamp(0.8, 0.8, 1.2), gives
                        // 0.8; after 0.56 s or more the first factor is 0.16 / 0.85 ≈ 0.19, so the
                        // result hits the 0.3 floor.
                        m_swipeAction(InputState.Up | GetSwipeDirection(diff), Mathf.Clamp(((1 - Mathf.Min(m_currentHoldTime / 2, 0.28f) * 3) / 0.85f) * Mathf.Clamp((float) diff.magnitude / 50, 0.8f, 1.2f), 0.3f, 1.3f));
                    }
                    // A hold starts after 0.15 s of touching without reaching swipe distance or
                    // swiping, and never while an EulaController instance exists; once started it
                    // continues every frame even if the finger later moves far.
                    if (m_isHolding == true ||
                        ( m_currentHoldTime >= .15f &&
                          minSwipeReached == false &&
                          m_hasSwiped == false &&
                          MonoSingleton<EulaController>.Instance == null))
                    {
                        if (!m_isHolding)
                        {
                            // Down is sent once, on the frame the hold begins, followed by Hold on
                            // that same frame.
                            m_holdAction(InputState.Down);
                            m_isHolding = true;
                        }
                        m_holdAction(InputState.Hold);
                    }
                    break;
                case InputState.Up:
                    // Ends an active hold, or turns a release near the start point into a tap that
                    // sends Down, Hold and Up in one frame; this check has no EULA condition.
                    if (m_isHolding || ((Vector2) Input.mousePosition - m_swipeStartPoint).sqrMagnitude < MinSwipeMagnitudeSqr)
                    {
                        if (!m_isHolding)
                        {
                            m_holdAction(InputState.Down);
                            m_holdAction(InputState.Hold);
                        }
                        m_holdAction(InputState.Up);
                    }
                    break;
            }
        }

        public InputState GetTouchInputState(OVRInput.Touch touch)
        {
            // Checks run in the order Down, Up, Hold across all controllers, so a press frame
            // reports Down.
            if (OVRInput.GetDown(touch, OVRInput.Controller.All))
            {
                return InputState.Down;
            }
            if (OVRInput.GetUp(touch, OVRInput.Controller.All))
            {
                return InputState.Up;
            }
            if (OVRInput.Get(touch, OVRInput.Controller.All))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }

        public InputState GetButtonInputState(OVRInput.Button button)
        {
            // Same ordering as GetTouchInputState, applied to a button.
            if (OVRInput.GetDown(button, OVRInput.Controller.All))
            {
                return InputState.Down;
            }
            if (OVRInput.GetUp(button, OVRInput.Controller.All))
            {
                return InputState.Up;
            }
            if (OVRInput.Get(button, OVRInput.Controller.All))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }
    }
}
