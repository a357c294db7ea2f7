/*
 * Input listener used while the EULA is up. Both stick axes and swipes scroll the text through
 * EulaController, and a primary press tries to interact with the object being looked at. All other
 * inputs are ignored.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class EulaInputListener : IInputListener
    {
        private readonly EulaController m_eulaController;

        public EulaInputListener(EulaController eulaController)
        {
            m_eulaController = eulaController;
        }

        public void OnMenuInput(InputState inputState) { }

        public void OnPointTriggerInput(InputState inputState) { }

        public void OnPrimaryAxisInput(InputState inputState)
        {
            switch (inputState)
            {
                case InputState.AxisDown:
                    // The scale 0.5·Δt is a Lerp factor toward maximum speed, so holding the axis
                    // raises speed gradually; at 60 fps each frame closes about 0.8% of the gap.
                    m_eulaController.ScrollDown(.5f * Time.deltaTime);
                    break;
                case InputState.AxisUp:
                    m_eulaController.ScrollUp(.5f * Time.deltaTime);
                    break;
            }
        }

        public void OnPrimaryInput(InputState inputState)
        {
            switch (inputState)
            {
                case InputState.Down:
                    m_eulaController.PlayerControl.TryInteractWithObject(false);
                    break;
            }
        }

        public void OnRecenterInput(InputState inputState) { }

        public void OnSecondaryAxisInput(InputState inputState)
        {
            // The state is combined with InputState.Axis before matching, then drives the same
            // scroll calls as the primary axis.
            switch (inputState | InputState.Axis)
            {
                case InputState.AxisDown:
                    m_eulaController.ScrollDown(.5f * Time.deltaTime);
                    break;
                case InputState.AxisUp:
                    m_eulaController.ScrollUp(.5f * Time.deltaTime);
                    break;
            }
        }

        public void OnSecondaryInput(InputState inputState) {}

        public void OnSwipeInput(InputState inputState, float speed)
        {
            // Swipes are inverted, so upward swipes scroll down. Raising speed to the 8th power
            // favours fast swipes: speed 1 gives scale 5, which Mathf.Lerp clamps to 1, so speed
            // jumps straight to the maximum, while speed 0.5 gives about 0.02.
            switch (inputState & InputState.Axis)
            {
                case InputState.AxisUp:
                    m_eulaController.ScrollDown(5 * Mathf.Pow(speed, 8));
                    break;
                case InputState.AxisDown:
                    m_eulaController.ScrollUp(5 * Mathf.Pow(speed, 8));
                    break;
            }
        }

        public void OnTeleportInput(InputState inputState) { }
    }
}
