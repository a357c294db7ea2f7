 /*
  * Turns a tracked controller remote's buttons and touchpad into listener callbacks once per
  * Update. Buttons are polled through a dictionary of combined delegates keyed by button. Touchpad
  * positions are sampled into a queue so that movement across a sliding window of samples can be
  * recognised as a swipe. After the first swipe of a touch, later samples are classified by which
  * region of the pad the finger rests in, until the touch ends or a button press restarts
  * tracking. BindActions chooses between the menu, teleport and axis callbacks and a single swipe
  * callback used while an EulaController instance exists.
  */
 using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Scripts.Enums;
using Assets.Scripts.Utils;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.WandsInput 
{
    public class GearVrControllerInputSwipe : IPlatformInput
    {
        public bool IsCorrectInputSystem
        {
            get
            {
                // True when either the left or the right tracked remote is connected; the button
                // and touch reads below also query both remotes together.
                return OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) || OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
            }
        }
        public AimInput Aim
        {
            get
            {
                return AimInput.Remote;
            }
        }
        public WandInput WandInput
        {
            get
            {
                return WandInput.Stick;
            }
        }

        private const OVRInput.Button Menu = OVRInput.Button.Back;
        private const OVRInput.Button Primary = OVRInput.Button.PrimaryIndexTrigger;
        private const OVRInput.Button Teleport = OVRInput.Button.PrimaryTouchpad;
        private const OVRInput.Touch Touch = OVRInput.Touch.PrimaryTouchpad;
        private const OVRInput.Axis2D TouchAxis = OVRInput.Axis2D.PrimaryTouchpad;

        /// <summary>
        /// Each value is a combined delegate, so binding the same button twice calls both handlers;
        /// after unbinding, the entry stays in the dictionary and may hold null.
        /// </summary>
        private readonly Dictionary<OVRInput.Button, Action<InputState>> ButtonBindings = new Dictionary<OVRInput.Button, Action<InputState>>();
        /// <summary>
        /// Receives every non-None touch state, including the Up on release; it stays null while
        /// the EULA callback is in use.
        /// </summary>
        private Action<InputState> m_swipeAction;
        /// <summary>
        /// Set only when an EulaController instance exists at bind time; GetSwipeState calls it
        /// directly with the direction and the swipe length.
        /// </summary>
        private Action<InputState, float> m_eulaSwipeAction;
        /// <summary>
        /// Touchpad samples since the touch began or the last reset; while searching for a swipe,
        /// its oldest entry is the start point.
        /// </summary>
        private Queue<Vector2> m_swipePoints = new Queue<Vector2>();
        /// <summary>
        /// Once the queue exceeds this count the oldest sample is dropped, so the swipe start stays
        /// at most 20 samples behind the current one.
        /// </summary>
        private const int MaxSwipePoints = 20;
        /// <summary>
        /// Distance from the pad center along the dominant axis that a resting finger must exceed
        /// to report a direction after a swipe.
        /// </summary>
        private const float MinSwipeCenterOffset = .25f;
        private const float MinSwipeDistance = .8f;
        /// <summary>
        /// Squared so GetSwipeState can compare against sqrMagnitude without a square root: 0.8 *
        /// 0.8 = 0.64.
        /// </summary>
        private const float MinSwipeDistanceSqr = MinSwipeDistance * MinSwipeDistance;
        /// <summary>
        /// True while still looking for the first swipe of a touch; once one is found it turns
        /// false, and later samples go to GetStateInsideSlice.
        /// </summary>
        private bool m_firstSwipeInput = false;
        /// <summary>
        /// Last reported direction, used to add Down only when the direction changes.
        /// </summary>
        private InputState m_previousSwipeState = InputState.None;

        public void BindActions(IInputListener listener)
        {
            // While a EULA is shown, only the trigger and the EULA swipe get bound, so the menu,
            // teleport and axis callbacks stay unset.
            if (MonoSingleton<EulaController>.Instance != null)
            {
                m_eulaSwipeAction = listener.OnSwipeInput;
            }
            else
            {
                BindButton(OVRInput.Button.Back, listener.OnMenuInput);
                BindButton(OVRInput.Button.PrimaryTouchpad, listener.OnTeleportInput);
				m_swipeAction = listener.OnPrimaryAxisInput;
            }
            BindButton(OVRInput.Button.PrimaryIndexTrigger, listener.OnPrimaryInput);
        }

        public void UnbindActions(IInputListener listener)
        {
            // Removing a delegate that was never added leaves the entry unchanged, so this works
            // after either binding mode.
            UnbindButton(OVRInput.Button.Back, listener.OnMenuInput);
            UnbindButton(OVRInput.Button.PrimaryTouchpad, listener.OnTeleportInput);
            UnbindButton(OVRInput.Button.PrimaryIndexTrigger, listener.OnPrimaryInput);
            m_swipeAction = null;
            m_eulaSwipeAction = null;
        }

        private void BindButton(OVRInput.Button button, Action<InputState> action)
        {
            if (ButtonBindings.ContainsKey(button))
            {
                ButtonBindings[button] += action;
            }
            else
            {
                ButtonBindings.Add(button, action);
            }
        }

        private void UnbindButton(OVRInput.Button button, Action<InputState> action)
        {
            if (ButtonBindings.ContainsKey(button))
            {
                ButtonBindings[button] -= action;
            }
        }

        public void Update()
        {
            // Buttons run first, so a Down there calls ResetSwipe before this frame's touch sample
            // is read.
            CheckButtonBindings();
            CheckSwipeInput();

        }

        private void CheckButtonBindings()
        {
            foreach (KeyValuePair<OVRInput.Button, Action<InputState>> binding in ButtonBindings)
            {
                InputState inputState = GetButtonInputState(binding.Key);

                if (inputState == InputState.None)
                    continue;

                if (binding.Value != null)
                {
                    binding.Value(inputState);
                    // A new press, such as clicking the touchpad, restarts swipe detection from
                    // the current pad position; this happens only for bindings whose delegate is
                    // non-null.
                    if (inputState == InputState.Down)
                    {
                        ResetSwipe();
                    }
                }
            }
        }

        private void CheckSwipeInput()
        {
            // GetTouchState runs even when m_swipeAction is null, because in EULA mode it is what
            // fires m_eulaSwipeAction.
            InputState swipeState = GetTouchState();

            if (swipeState == InputState.None)
                return;
            if (m_swipeAction != null)
            {
                m_swipeAction(swipeState);
            }
        }

        private InputState GetButtonInputState(OVRInput.Button button)
        {
            // Checks run in the order Down, Up, Hold, so the frame of a press reports Down rather
            // than Hold.
            if (OVRInput.GetDown(button, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                return InputState.Down;
            }
            if (OVRInput.GetUp(button, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                return InputState.Up;
            }
            if (OVRInput.Get(button, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }

        private void ResetSwipe()
        {
            m_swipePoints.Clear();
            m_firstSwipeInput = true;
            // The current pad position becomes the only sample and therefore the swipe start
            // point.
            m_swipePoints.Enqueue(OVRInput.Get(TouchAxis, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote));
        }

        private InputState GetStateInsideSlice(Vector2 currentPoint)
        {
            float x = currentPoint.x;
            float y = currentPoint.y;

            // The larger absolute coordinate picks the axis, and the offset must then pass
            // MinSwipeCenterOffset: for (0.1, 0.6) y dominates and 0.6 > 0.25 gives AxisUp, plus
            // Down if ContainsFlag says the previous state lacked AxisUp.
            if (Mathf.Abs(y) > Mathf.Abs(x))
            {
                if (y > MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisUp;
                    if (!m_previousSwipeState.ContainsFlag(state))
                    {
                        state |= InputState.Down;
                    }
                    return m_previousSwipeState = state;
                }
                else if (y < -MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisDown;
                    if (!m_previousSwipeState.ContainsFlag(state))
                    {
                        state |= InputState.Down;
                    }
                    return m_previousSwipeState = state;
                }
            }
            else
            {
                if (x > MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisRight;
                    if (!m_previousSwipeState.ContainsFlag(state))
                    {
                        state |= InputState.Down;
                    }
                    return m_previousSwipeState = state;
                }
                else if (x < -MinSwipeCenterOffset)
                {
                    InputState state = InputState.AxisLeft;
                    if (!m_previousSwipeState.ContainsFlag(state))
                    {
                        state |= InputState.Down;
                    }
                    return m_previousSwipeState = state;
                }
            }
            // In the center band, or on the dominant axis below the offset as with (0.1, 0.2), the
            // last direction keeps being reported with Down cleared.
            return m_previousSwipeState &= ~InputState.Down;
        }

        private InputState GetSwipeState(Vector2 currentPoint, Vector2 swipeStartPoint)
        {
            Vector2 swipeVector = currentPoint - swipeStartPoint;

            // Needs a squared length of 0.64, or only 0.32 when the EULA callback is bound; start
            // (-0.5, 0) to (0.4, 0.1) gives (0.9, 0.1), squared 0.82, which passes and, with x
            // dominant and positive, returns AxisRight | Down.
            if (swipeVector.sqrMagnitude >= MinSwipeDistanceSqr || m_eulaSwipeAction != null && swipeVector.sqrMagnitude >= .8f * .4f)
            {
                m_firstSwipeInput = false;
                // Ties go to the horizontal axis; a zero-length vector never gets here because it
                // fails the threshold.
                if (Mathf.Abs(swipeVector.x) >= Mathf.Abs(swipeVector.y))
                {
                    if (swipeVector.x > 0)
                    {
                        // Stored without Down, so the next slice check sees the same direction and
                        // does not report a second Down.
                        m_previousSwipeState = InputState.AxisRight;
                        if (m_eulaSwipeAction != null)
                        {
                            m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                        }
                        return m_previousSwipeState | InputState.Down;
                    }
                    else
                    {
                        m_previousSwipeState = InputState.AxisLeft;
                        if (m_eulaSwipeAction != null)
                        {
                            m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                        }
                        return m_previousSwipeState | InputState.Down;
                    }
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
                    else
                    {
                        m_previousSwipeState = InputState.AxisDown;
                        if (m_eulaSwipeAction != null) {
                            m_eulaSwipeAction(m_previousSwipeState, swipeVector.magnitude);
                        }
                        return m_previousSwipeState | InputState.Down;
                    }
                }
            }
            return InputState.None;
        }

        private InputState GetTouchState()
        {
            // On the touch-down frame only the swipe is reset and None is returned, so listeners
            // see nothing until the next frame.
            if (OVRInput.GetDown(Touch, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                ResetSwipe();
            }
            else if (OVRInput.Get(Touch, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                Vector2 currentPoint = OVRInput.Get(TouchAxis, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote);
                m_swipePoints.Enqueue(currentPoint);
                if (!m_firstSwipeInput)
                {
                    return GetStateInsideSlice(currentPoint);
                }
                Vector2 start;

                // Dropping the oldest sample puts the start 20 samples back, so a slow drag spread
                // over many frames may never reach the swipe distance; until the queue fills, the
                // touch-down point is the start.
                if (m_swipePoints.Count > MaxSwipePoints)
                {
                    start = m_swipePoints.Dequeue();
                }
                else
                {
                    start = m_swipePoints.Peek();
                }
                return GetSwipeState(currentPoint, start);
            }
            else if (OVRInput.GetUp(Touch, OVRInput.Controller.LTrackedRemote | OVRInput.Controller.RTrackedRemote))
            {
                // Release is reported as Up whether or not a swipe happened.
                return InputState.Up;
            }
            return InputState.None;
        }
    }
}
