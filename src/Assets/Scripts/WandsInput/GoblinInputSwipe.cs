/*
 * Turns the Pvr controller's touchpad and two buttons into InputState events for an
 * IInputListener, polled once per frame through Update. Update first checks for a both-button
 * press, which aborts the active spell and blocks other input until the buttons are released.
 * Otherwise it reads the primary button, the touchpad swipe and the secondary button, in that
 * order. A touch records a start point, and the first move far enough from it gives a swipe
 * direction; after that, the direction comes from where the finger sits on the pad. When
 * EulaController exists at bind time, only the primary and EULA swipe callbacks are bound, and
 * swipes need a shorter move.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using Pvr_UnitySDKAPI;
using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class GoblinInputSwipe : IPlatformInput
    {
        const Pvr_KeyCode PrimaryButton = Pvr_KeyCode.TOUCHPAD;

        const Pvr_KeyCode SecondaryButton = Pvr_KeyCode.APP;

        Action<InputState> m_swipeAction;

        Action<InputState> m_primaryAction;

        Action<InputState> m_menuAction;

        Action<InputState> m_teleportAction; 

        Action<InputState, float> m_eulaSwipeAction;

        /// <summary>
        /// True from the frame a touch begins until the frame it ends; GetTouchState uses it to
        /// tell a new touch from an ongoing one.
        /// </summary>
        bool m_isTouching;

        /// <summary>
        /// Set when both buttons go down together; while it is set, Update skips the other inputs
        /// until UpdateMenuInput sees the release.
        /// </summary>
        bool m_awaitingDoubleButtonRelease;

        /// <summary>
        /// Maps a raw touchpad reading to -1..1 once 1 is subtracted: a reading of 0 gives -1,
        /// 127.5 gives 0 and 255 gives 1.
        /// </summary>
        const float PicoToNormal = 1f / 127.5f;

        /// <summary>
        /// Once the point queue holds more than this many samples, the oldest is removed and used
        /// as the swipe start, so the move is measured over about the last 20 samples.
        /// </summary>
        const int MaxSwipePoints = 20;

        /// <summary>
        /// Dead zone for GetStateInsideSlice: the finger must be more than 0.25 from the pad center
        /// on its dominant axis to report a direction.
        /// </summary>
        const float MinSwipeCenterOffset = 0.25f;

        /// <summary>
        /// Squared below to about 0.5, so a swipe needs a move of about 0.707 in pad units; with
        /// the EULA callback bound, the squared threshold is halved, which means a move of 0.5.
        /// </summary>
        const float MinSwipeDistance = 0.707f;

        const float MinSwipeDistanceSqr = MinSwipeDistance * MinSwipeDistance;

        /// <summary>
        /// Touch positions since the last ResetSwipe; the front of the queue is the swipe start
        /// point.
        /// </summary>
        readonly Queue<Vector2> m_swipePoints = new Queue<Vector2>();

        /// <summary>
        /// True until the first swipe of a touch is detected; after that, direction comes from the
        /// finger's position instead of its movement.
        /// </summary>
        bool m_firstSwipeInput;

        /// <summary>
        /// Last reported swipe direction, used to add Down only when the direction changes.
        /// </summary>
        InputState m_previousSwipeState;

        public bool IsCorrectInputSystem
        {
            get { return true; }
        }

        public AimInput Aim
        {
            get { return AimInput.Remote; }
        }

        public WandInput WandInput { get { return WandInput.Stick; } }

        /// <summary>
        /// The primary callback is bound in both cases; with EulaController present, the axis, menu
        /// and teleport callbacks stay null, so their ?. invocations do nothing.
        /// </summary>
        public void BindActions(IInputListener listener)
        {
            if (EulaController.Instance != null)
            {
                m_eulaSwipeAction = listener.OnSwipeInput;
            }
            else
            {
                m_swipeAction = listener.OnPrimaryAxisInput;
                m_menuAction = listener.OnMenuInput;
                m_teleportAction = listener.OnTeleportInput;
                
            }
            m_primaryAction = listener.OnPrimaryInput;
        }

        public void UnbindActions(IInputListener listener)
        {
            m_eulaSwipeAction = null;
            m_swipeAction = null;
            m_primaryAction = null;
            m_menuAction = null;
            m_teleportAction = null;
        }

        public void Update()
        {
            bool justPressedBothButtons;
            bool shouldGatherOtherInput;

            // Runs first so that a two-button press can suppress the single-button and swipe
            // handling for this frame.
            UpdateMenuInput(out justPressedBothButtons, out shouldGatherOtherInput);

            if (justPressedBothButtons)
            {
                // Sends teleport Up and then aborts casting, so the two-button gesture leaves
                // neither a teleport nor a spell cast in progress.
                m_teleportAction?.Invoke(InputState.Up);
                PlayerManager.Instance.LocalPlayer.Wand.ActiveSpell.AbortSpellCasting();
            }
            
            if (shouldGatherOtherInput)
            {
                UpdatePrimaryInput();
                UpdateSwipeInput();
                UpdateSecondaryInput();
            }
        }

        private void UpdatePrimaryInput()
        {
            InputState inputState = GetButtonInputState(PrimaryButton);
            if (inputState == InputState.None) return;
            m_primaryAction?.Invoke(inputState);
            // Restarting the swipe on the press makes later swipe detection measure from where the
            // finger was at the click.
            if (inputState == InputState.Down) ResetSwipe();
        }

        private void UpdateSecondaryInput()
        {
            InputState inputState = GetButtonInputState(SecondaryButton);

            switch (inputState)
            {
                case InputState.Down:
                    {
                        m_teleportAction?.Invoke(inputState);
                        break;
                    }
                case InputState.Up:
                    {
                        // Releasing the secondary button while teleport is the active spell also
                        // sends a primary Down and restarts the swipe, before the teleport Up goes
                        // out.
                        if (PlayerManager.Instance.LocalPlayer.Wand.ActiveSpell.Type == Spell.Spell_Teleport)
                        {
                            m_primaryAction?.Invoke(InputState.Down);
                            ResetSwipe();
                        }

                        m_teleportAction?.Invoke(inputState);
                        break;
                    }
            }
        }

        private void UpdateMenuInput(out bool justPressedBothButtons, out bool shouldGatherOtherInput)
        {
            justPressedBothButtons = false;
            shouldGatherOtherInput = true;
            InputState secondaryButtonState = GetButtonInputState(SecondaryButton);
            InputState primaryButtonState = GetButtonInputState(PrimaryButton);
            // InputState is combined as flags, so the OR holds Down if either button went down
            // this frame.
            InputState bothButtonsState = primaryButtonState | secondaryButtonState;

            if (bothButtonsState == InputState.None) return;
            // Starts the gesture only when one button went down and the other is also active, for
            // example primary Down with secondary Hold.
            if (bothButtonsState.ContainsFlag(InputState.Down) && primaryButtonState != InputState.None &&
                secondaryButtonState != InputState.None)
            {
                justPressedBothButtons = m_awaitingDoubleButtonRelease = true;
            }

            if (m_awaitingDoubleButtonRelease)
            {
                shouldGatherOtherInput = false;
                if (bothButtonsState.ContainsFlag(InputState.Up))
                {
                    // The wait ends when one button reports Up and the other is idle, or when both
                    // report the same state (both Up this frame); primary Up with secondary still
                    // Hold keeps waiting.
                    if (primaryButtonState == InputState.None || secondaryButtonState == InputState.None ||
                        primaryButtonState == secondaryButtonState)
                    {
                        m_awaitingDoubleButtonRelease = false;
                        m_menuAction?.Invoke(InputState.Up);
                    }
                }
            }
        }

        private void UpdateSwipeInput()
        {
            InputState swipeState = GetTouchState();
            if (swipeState == InputState.None) return;
            m_swipeAction?.Invoke(swipeState);
        }

        public InputState GetButtonInputState(Pvr_KeyCode button)
        {
            // Down and Up are checked before held, so a press or release frame reports that edge
            // rather than Hold.
            if (Controller.UPvr_GetKeyDown(button))
            {
                return InputState.Down;
            }
            if (Controller.UPvr_GetKeyUp(button))
            {
                return InputState.Up;
            }
            if (Controller.UPvr_GetKey(button))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }

        void ResetSwipe()
        {
            // The current pad position becomes the new start point, and the next moves are
            // measured against it.
            m_swipePoints.Clear();
            m_firstSwipeInput = true;
            m_swipePoints.Enqueue(GetTouchPadPosition());
        }
        
        /// <summary>
        /// Gives a direction from the finger's absolute position: the larger of |x| and |y| picks
        /// the axis and its sign picks the direction, outside the 0.25 dead zone. Down is added
        /// only when that direction differs from the last one; inside the dead zone, the last
        /// direction is returned with Down cleared. Example: (0.1, -0.6) gives AxisDown, plus Down
        /// if the previous state was not AxisDown.
        /// </summary>
        InputState GetStateInsideSlice(Vector2 currentPoint)
        {
            float x = currentPoint.x;
            float y = currentPoint.y;

            if (Mathf.Abs(y) > Mathf.Abs(x))
            {
                if (y > MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisUp;
                    if (!m_previousSwipeState.ContainsFlag(state)) state |= InputState.Down;
                    return m_previousSwipeState = state;
                }

                if (y < -MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisDown;
                    if (!m_previousSwipeState.ContainsFlag(state)) state |= InputState.Down;
                    return m_previousSwipeState = state;
                }
            }
            else
            {
                if (x > MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisRight;
                    if (!m_previousSwipeState.ContainsFlag(state)) state |= InputState.Down;
                    return m_previousSwipeState = state;
                }

                if (x < -MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisLeft;
                    if (!m_previousSwipeState.ContainsFlag(state)) state |= InputState.Down;
                    return m_previousSwipeState = state;
                }
            }

            return m_previousSwipeState &= ~InputState.Down;
        }

        /// <summary>
        /// Measures the move from the start point. At or past the threshold it ends the first-swipe
        /// phase and returns the dominant-axis direction with Down, with horizontal winning ties.
        /// Example: offset (0.6, -0.5) has squared length 0.61, which is at least 0.5, so the
        /// result is AxisRight|Down. The EULA callback, when bound, also gets the direction and the
        /// move length.
        /// </summary>
        private InputState GetSwipeState(Vector2 currentPoint, Vector2 swipeStartPoint)
        {
			
            Vector2 offset = currentPoint - swipeStartPoint;

			if (offset.sqrMagnitude >= MinSwipeDistanceSqr || (m_eulaSwipeAction != null && offset.sqrMagnitude >= MinSwipeDistanceSqr * 0.5f))
			{
                m_firstSwipeInput = false;
                if (Mathf.Abs(offset.x) >= Mathf.Abs(offset.y))
                {
                    if (offset.x > 0)
                    {
                        m_previousSwipeState = InputState.AxisRight;
                        m_eulaSwipeAction?.Invoke(m_previousSwipeState, offset.magnitude);
                        return m_previousSwipeState | InputState.Down;
                    }

                    m_previousSwipeState = InputState.AxisLeft;
                    m_eulaSwipeAction?.Invoke(m_previousSwipeState, offset.magnitude);
                    return m_previousSwipeState | InputState.Down;
                }

                if (offset.y > 0)
                {
                    m_previousSwipeState = InputState.AxisUp;
                    m_eulaSwipeAction?.Invoke(m_previousSwipeState, offset.magnitude);
                    return m_previousSwipeState | InputState.Down;
                }

                m_previousSwipeState = InputState.AxisDown;
                m_eulaSwipeAction?.Invoke(m_previousSwipeState, offset.magnitude);
                return m_previousSwipeState | InputState.Down;
            }

            return InputState.None;
        }

        private Vector2 GetTouchPadPosition()
        {
            // The SDK's index 1 value becomes x and index 0 becomes y, each mapped to -1..1.
            return new Vector2(PicoToNormal * Controller.UPvr_GetTouchPadPosition(1) - 1, PicoToNormal * Controller.UPvr_GetTouchPadPosition(0) - 1);
        }

        /// <summary>
        /// A new touch only records its start point and reports None. Later frames while touching
        /// add a point and report a swipe state, and the first frame without touch reports Up.
        /// </summary>
        private InputState GetTouchState()
        {
            if (!m_isTouching && Controller.UPvr_IsTouching())
            {
                m_isTouching = true;
                ResetSwipe();
            }
            else
            {
                if (Controller.UPvr_IsTouching())
                {
                    Vector2 swipePoint = GetTouchPadPosition();
                    m_swipePoints.Enqueue(swipePoint);
                    if (!m_firstSwipeInput)
                    {
                        return GetStateInsideSlice(swipePoint);
                    }
                    Vector2 startPoint;
                    // Past MaxSwipePoints, the oldest point is removed and used as the start;
                    // until then, the first point of the touch is used.
                    if (m_swipePoints.Count > MaxSwipePoints) startPoint = m_swipePoints.Dequeue();
                    else startPoint = m_swipePoints.Peek();
                    return GetSwipeState(swipePoint, startPoint);
                }
                if (m_isTouching && !Controller.UPvr_IsTouching())
                {
                    m_isTouching = false;
                    return InputState.Up;
                }
            }
            return InputState.None;
        }
    }
}
