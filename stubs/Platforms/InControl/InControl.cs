// Stand-in for InControl: one gamepad (InputManager.ActiveDevice) whose controls read a state table a test or the host sets.
using StandIns.Platforms;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        None = 0,
        LeftStickX,
        LeftStickY,
        RightStickX,
        RightStickY,
        Action1,
        Start,
        LeftBumper,
        RightBumper,
        LeftTrigger,
        RightTrigger,
    }

    public class InControlManager : MonoBehaviour
    {
        public bool dontDestroyOnLoad = true;
    }

    public static class InputManager
    {
        internal static readonly DeviceTable<InputControlType, float> s_controls = new DeviceTable<InputControlType, float>();

        public static InputDevice ActiveDevice { get; } = new InputDevice();

        /// <summary>Test/host knob: a control's value (buttons 0 or 1, sticks and triggers -1..1); any non-zero value counts as pressed.</summary>
        public static void SetStandInControl(InputControlType control, float value)
        {
            s_controls.Set(control, value);
        }
    }

    public class InputDevice
    {
        public InputControl GetControl(InputControlType controlType)
        {
            return new InputControl(controlType);
        }
    }

    public class InputControl
    {
        private readonly InputControlType m_type;

        internal InputControl(InputControlType type)
        {
            m_type = type;
        }

        public float Value { get { return InputManager.s_controls.Now(m_type); } }
        public bool IsPressed { get { return InputManager.s_controls.IsSet(m_type); } }
        public bool WasPressed { get { return InputManager.s_controls.Down(m_type); } }
        public bool WasReleased { get { return InputManager.s_controls.Up(m_type); } }

        public static implicit operator bool(InputControl control)
        {
            return control != null && control.IsPressed;
        }

        public static implicit operator float(InputControl control)
        {
            return control == null ? 0f : control.Value;
        }
    }
}
