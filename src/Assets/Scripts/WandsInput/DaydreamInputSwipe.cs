/*
 * Reads the Daydream click button, app button and touchpad each frame and turns them into listener
 * callbacks for primary, teleport, menu and directional swipe input. Update first runs
 * UpdateMenuInput, which detects both buttons pressed together and suppresses all other input
 * while it waits for their release. Otherwise primary, touch-swipe and secondary input are
 * processed in that order. Swipe detection keeps a queue of touch positions: the first gesture of
 * a touch is measured as a distance from an earlier point, and later frames are classified by
 * where the finger sits on the pad. When an EulaController instance exists at bind time, swipes go
 * to a separate handler that also receives the swipe length.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Patterns;
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.WandsInput
{
    public class DaydreamInputSwipe : IPlatformInput
    {
        private Action<InputState> m_swipeAction;
        private Action<InputState> m_primaryAction;
        private Action<InputState> m_menuAction;
        private Action<InputState> m_teleportAction;
        /// <summary>
        /// Set only when bound during the EULA, and its presence also lowers the distance threshold
        /// in GetSwipeState.
        /// </summary>
        private Action<InputState, float> m_eulaSwipeAction;

        private float m_secondaryHoldTime = 0;
        private const float MaxSecondaryHoldTimeForMenu = 0.25f;

        /// <summary>
        /// True from the frame both buttons are seen pressed until the release that ends the chord.
        /// While it is set, Update skips primary, swipe and secondary processing.
        /// </summary>
        private bool m_awaitingDoubleButtonRelease;


        private const int MaxSwipePoints = 20;

        /// <summary>
        /// Holds touch positions since the last reset, oldest first. During the first gesture it is
        /// trimmed back to at most MaxSwipePoints entries, and its oldest entry is the point the
        /// gesture is measured from.
        /// </summary>
        private Queue<Vector2> m_swipePoints = new Queue<Vector2>();

        private const float MinSwipeCenterOffset = 0.25f;
        private const float MinSwipeDistance = 0.707f;
        /// <summary>
        /// 0.707 squared is about 0.4998, and it is compared against squared lengths so no square
        /// root is needed.
        /// </summary>
        private const float MinSwipeDistanceSqr = MinSwipeDistance * MinSwipeDistance;
        /// <summary>
        /// True from a reset until a swipe passes the distance threshold, and GetTouchState uses it
        /// to choose between GetSwipeState and GetStateInsideSlice.
        /// </summary>
        private bool m_firstSwipeInput;

        /// <summary>
        /// Holds the last direction reported by swipe classification. A direction carries the Down
        /// flag only on the frame it is not already contained in this value.
        /// </summary>
        private InputState m_previousSwipeState = InputState.None;

        public bool IsCorrectInputSystem { get { return true; } }
        public AimInput Aim { get { return AimInput.Remote; } }
        public WandInput WandInput { get { return WandInput.Stick; } }

        public void BindActions(IInputListener listener)
        {
            // The mode is fixed at bind time. During the EULA only the swipe-with-length and
            // primary handlers are stored, so the menu and teleport calls are skipped by their
            // null checks.
            if (MonoSingleton<EulaController>.Instance != null)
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
            // Clears every handler regardless of which listener is passed.
            m_eulaSwipeAction = null;
            m_swipeAction = null;
            m_primaryAction = null;
            m_menuAction = null;
            m_teleportAction = null;
        }

        public void Update()
        {
            bool justPressedBothButtons, shouldUpdateSwipeInput;

            UpdateMenuInput(out justPressedBothButtons, out shouldUpdateSwipeInput);

            // On the chord's first frame, any teleport in progress is ended with Up and the active
            // spell's casting is aborted.
            if (justPressedBothButtons)
            {
                if (m_teleportAction != null)
                {
                    m_teleportAction(InputState.Up);
                }
                PlayerManager.Instance.LocalPlayer.Wand.ActiveSpell.AbortSpellCasting();
            }

            if (shouldUpdateSwipeInput)
            {
                UpdatePrimaryInput();
                UpdateSwipeInput();
                UpdateSecondaryInput();
            }
        }

        private void UpdatePrimaryInput()
        {
            InputState state = GetPrimaryInput();
            if (state != InputState.None)
            {
                if (m_primaryAction != null)
                {
                    m_primaryAction(state);
                }
                // A click restarts swipe tracking from the current touch position, so the next
                // swipe is measured from there.
                if (state == InputState.Down)
                {
                    ResetSwipe();
                }
            }
        }

        private void UpdateSecondaryInput()
        {
            InputState state = GetSecondaryInput();
            switch (state)
            {
                case InputState.Down:
                    if (m_teleportAction != null)
                    {
                        m_teleportAction(state);
                    }
                    break;

                case InputState.Up:
                    // Hold and None are ignored. Releasing the app button while the teleport spell
                    // is active also sends a primary Down and restarts swipe tracking, before the
                    // teleport Up is delivered.
                    if (PlayerManager.Instance.LocalPlayer.Wand.ActiveSpell.Type == Spell.Spell_Teleport)
                    {
                        if (m_primaryAction != null)
                        {
                            m_primaryAction(InputState.Down);
                        }
                        ResetSwipe();
                    }
                    if (m_teleportAction != null)
                    {
                        m_teleportAction(state);
                    }
                    break;
            }
        }

        private void UpdateMenuInput(out bool justPressedBothButtons, out bool shouldGatherOtherInput)
        {
            justPressedBothButtons = false;
            shouldGatherOtherInput = true;

            InputState primaryState = GetPrimaryInput();
            InputState secondaryState = GetSecondaryInput();

            // Combining the two states as flags lets a single ContainsFlag test check whether
            // either button went Down or Up.
            InputState combinedButtonState = primaryState | secondaryState;
            if (combinedButtonState == InputState.None)
            {
                return;
            }

            // A chord starts when either button goes Down while the other reports any state, for
            // example primary Down with secondary Hold.
            if (combinedButtonState.ContainsFlag(InputState.Down) &&
                primaryState != InputState.None && secondaryState != InputState.None)
            {
                justPressedBothButtons = m_awaitingDoubleButtonRelease = true;
            }

            if (m_awaitingDoubleButtonRelease)
            {
                shouldGatherOtherInput = false;
                if (combinedButtonState.ContainsFlag(InputState.Up))
                {
                    // The chord ends on a release frame where one button is already idle or both
                    // release together. Example: primary Up with secondary Hold keeps waiting,
                    // then primary None with secondary Up on the next frame clears the flag and
                    // sends menu Up.
                    if (primaryState == InputState.None || secondaryState == InputState.None || primaryState == secondaryState)
                    {
                        m_awaitingDoubleButtonRelease = false;
                        if (m_menuAction != null)
                        {
                            m_menuAction(InputState.Up);
                        }
                    }
                }
            }
        }

        private void UpdateSwipeInput()
        {
            InputState state = GetTouchState();
            if (state != InputState.None)
            {
                if (m_swipeAction != null)
                {
                    m_swipeAction(state);
                }
            }
        }

        private InputState GetPrimaryInput()
        {
            if (GvrControllerInput.ClickButtonDown)
            {
                return InputState.Down;
            }
            if (GvrControllerInput.ClickButtonUp)
            {
                return InputState.Up;
            }
            if (GvrControllerInput.ClickButton)
            {
                return InputState.Hold;
            }
            return InputState.None;
        }

        /// <summary>
        /// Resets the hold timer on Down and adds the frame time on each Hold call. Down takes
        /// priority over Up and Hold, as in GetPrimaryInput.
        /// </summary>
        private InputState GetSecondaryInput()
        {
            if (GvrControllerInput.AppButtonDown)
            {
                m_secondaryHoldTime = 0;
                return InputState.Down;
            }
            if (GvrControllerInput.AppButtonUp)
            {
                return InputState.Up;
            }
            if (GvrControllerInput.AppButton)
            {
                m_secondaryHoldTime += Time.deltaTime;
                return InputState.Hold;
            }

            return InputState.None;
        }

        /// <summary>
        /// Seeds the queue with the current touch position so the first gesture is measured from
        /// it, and re-enters first-swipe mode.
        /// </summary>
        private void ResetSwipe()
        {
            m_swipePoints.Clear();
            m_firstSwipeInput = true;
            m_swipePoints.Enqueue(GvrControllerInput.TouchPosCentered);
        }

        /// <summary>
        /// Classifies the finger position by its larger axis and ignores positions within
        /// MinSwipeCenterOffset of the centre on that axis. Example: (0.1, 0.4) gives AxisUp, with
        /// Down added only if the previous state lacked AxisUp, while (0.1, 0.2) matches no
        /// direction and returns the previous state with Down removed.
        /// </summary>
        private InputState GetStateInsideSlice(Vector2 currentPoint)
        {
            var pointX = currentPoint.x;
            var pointY = currentPoint.y;
            if(Mathf.Abs(pointY) > Mathf.Abs(pointX))
            {
                if (pointY > MinSwipeCenterOffset)
                {
                    var returnState = InputState.AxisUp;
                    if (!m_previousSwipeState.ContainsFlag(returnState))
                        returnState |= InputState.Down;
                    return m_previousSwipeState = returnState;
                }

                if (pointY < -MinSwipeCenterOffset)
                {
                    var returnState = InputState.AxisDown;
                    if (!m_previousSwipeState.ContainsFlag(returnState))
                        returnState |= InputState.Down;
                    return m_previousSwipeState = returnState;
                }
            }
            else
            {
                if (pointX > MinSwipeCenterOffset)
                {
                    var returnState = InputState.AxisRight;
                    if (!m_previousSwipeState.ContainsFlag(returnState))
                        returnState |= InputState.Down;
                    return m_previousSwipeState = returnState;
                }

                if (pointX < -MinSwipeCenterOffset)
                {
                    var returnState = InputState.AxisLeft;
                    if (!m_previousSwipeState.ContainsFlag(returnState))
                        returnState |= InputState.Down;
                    return m_previousSwipeState = returnState;
                }
            }
            return m_previousSwipeState &= ~InputState.Down;
        }

        /// <summary>
        /// Returns None until the finger has moved far enough from the start point, then ends
        /// first-swipe mode and returns the dominant direction plus Down, with ties counting as
        /// horizontal. Example: start (0, 0) and current (0.6, -0.5) give a squared length of 0.61,
        /// which passes; |x| wins and x &gt; 0, so the result is AxisRight | Down, and any EULA
        /// handler receives a length of about 0.78.
        /// </summary>
        private InputState GetSwipeState(Vector2 currentPoint, Vector2 swipeStartPoint)
        {
            Vector2 swipeVector = currentPoint - swipeStartPoint;
            // With the EULA handler bound, a lower fixed squared threshold also qualifies.
            if (swipeVector.sqrMagnitude >= MinSwipeDistanceSqr || (m_eulaSwipeAction != null && swipeVector.sqrMagnitude >= 0.24992451f))
            {
                m_firstSwipeInput = false;
                if (Mathf.Abs(swipeVector.x) >= Mathf.Abs(swipeVector.y))
                {
                    if (swipeVector.x > 0)
                    {
                        m_previousSwipeState = InputState.AxisRight;
                        if (m_eulaSwipeAction != null)
                        {
                            m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                        }
                        // The stored state omits Down, so GetStateInsideSlice treats a finger that
                        // stays in the same direction as continuing rather than new.
                        return m_previousSwipeState | InputState.Down;
                    }
                    m_previousSwipeState = InputState.AxisLeft;
                    if (m_eulaSwipeAction != null)
                    {
                        m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                    }
                    return m_previousSwipeState | InputState.Down;
                }
                else
                {
                    if (swipeVector.y > 0)
                    {
                        m_previousSwipeState = InputState.AxisUp;
                        if (m_eulaSwipeAction != null)
                        {
                            m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                        }
                        return m_previousSwipeState | InputState.Down;
                    }
                    m_previousSwipeState = InputState.AxisDown;
                    if (m_eulaSwipeAction != null)
                    {
                        m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                    }
                    return m_previousSwipeState | InputState.Down;
                }
            }
            return InputState.None;
        }

        private InputState GetTouchState()
        {
            // The touch-down frame only restarts tracking and reports None.
            if (GvrControllerInput.TouchDown)
            {
                ResetSwipe();
            }
            else
            {
                if (GvrControllerInput.IsTouching)
                {
                    Vector2 newPoint = GvrControllerInput.TouchPosCentered;
                    m_swipePoints.Enqueue(newPoint);
                    if (m_firstSwipeInput)
                    {
                        Vector2 firstPoint;
                        // After enqueueing, more than MaxSwipePoints entries means the oldest is
                        // dropped and used as the start, keeping the window at 20 samples.
                        // Otherwise the earliest queued point is used.
                        if (m_swipePoints.Count > MaxSwipePoints)
                        {
                            firstPoint = m_swipePoints.Dequeue();
                        }
                        else
                        {
                            firstPoint = m_swipePoints.Peek();
                        }
                        return GetSwipeState(newPoint, firstPoint);
                    }
                    return GetStateInsideSlice(newPoint);
                }
                // A release reports Up whatever direction was last reported.
                if (GvrControllerInput.TouchUp)
                {
                    return InputState.Up;
                }
            }
            return InputState.None;
        }
    }
}
