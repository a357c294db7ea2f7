/*
 * Owns the current platform input and connects it to an input listener, recreating the input when
 * the platform stops reporting the right input system. SetInputMethod must run before
 * StartListening, and the lock flag that the input callbacks check also halts per-frame updates.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class WandsInputManager
    {
        IPlatformInput m_platformInput;
        IInputListener m_inputListener;

        bool m_inputLocked;

        public IAimTracker AimTracker { get; private set; }

        public WandsInputManager(IAimTracker aim)
        {
            AimTracker = aim;
        }

        public bool InputLocked
        {
            get { return m_inputLocked; }
            set
            {
                m_inputLocked = value;
                // Unlocking cancels any running platform haptics; locking leaves them going.
                if (!value) GameControl.Instance.Platform.CancelHaptics();
            }
        }

        public void SetInputMethod()
        {
            SetInputMethod(GameControl.Instance.Platform.CreateInputController());
        }

        private void SetInputMethod(IPlatformInput platformInput)
        {
            // Bindings on the old input are removed before it is replaced; the new input has no
            // bindings until StartListening runs again.
            if (m_inputListener != null)
                StopListening(m_inputListener);

            m_platformInput = platformInput;
            AimTracker.TryUpdateAimPivot(m_platformInput.Aim, m_platformInput.WandInput);
        }

        public void StartListening(IInputListener listener)
        {
            m_inputListener = listener;
            m_platformInput.BindActions(listener);
        }

        public void StopListening(IInputListener listener)
        {
            m_platformInput.UnbindActions(listener);
        }

        public void Update()
        {
            if (m_platformInput != null)
            {
                if (m_platformInput.IsCorrectInputSystem)
                {
                    if (InputLocked)
                        return;

                    m_platformInput.Update();
                }
                else
                {
                    // The platform builds a new controller, and the swap unbinds the current
                    // listener from the old one.
                    SetInputMethod();
                }
            }
        }
    }
}
