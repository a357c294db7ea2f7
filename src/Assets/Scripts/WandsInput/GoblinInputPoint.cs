 /*
  * Maps the Pvr_UnitySDKAPI controller's touchpad to the listener's primary input and its APP key
  * to the listener's secondary input. Each bound key is polled every Update and its Down, Up or
  * Hold state is forwarded. Bindings are combined delegates in a dictionary keyed by key code, so
  * several handlers can share a key and unbinding removes only the given one. IsCorrectInputSystem
  * always returns true, so this input reports itself usable whenever it is asked.
  */
 using System;
using System.Collections.Generic;

using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.WandsInput 
{
    using Pvr_UnitySDKAPI;
    public class GoblinInputPoint : IPlatformInput
    {
        public bool IsCorrectInputSystem
        {
            get
            {
                return true;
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
                return WandInput.Point;
            }
        }

        private const Pvr_KeyCode PrimaryButton = Pvr_KeyCode.TOUCHPAD;
        private const Pvr_KeyCode SecondaryButton = Pvr_KeyCode.APP;


        /// <summary>
        /// An entry stays after its last handler is removed and then holds null, which
        /// CheckButtonBindings skips.
        /// </summary>
        private readonly Dictionary<Pvr_KeyCode, Action<InputState>> ButtonBindings = new Dictionary<Pvr_KeyCode, Action<InputState>>();

        public void BindActions(IInputListener listener)
        {
            BindButton(Pvr_KeyCode.TOUCHPAD, listener.OnPrimaryInput);
            BindButton(Pvr_KeyCode.APP, listener.OnSecondaryInput);
        }

        public void UnbindActions(IInputListener listener)
        {
            UnbindButton(Pvr_KeyCode.TOUCHPAD, listener.OnPrimaryInput);
            UnbindButton(Pvr_KeyCode.APP, listener.OnSecondaryInput);
        }

        /// <summary>
        /// Adding to an existing entry combines delegates, so binding the same listener twice calls
        /// it twice.
        /// </summary>
        private void BindButton(Pvr_KeyCode button, Action<InputState> action)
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

        private void UnbindButton(Pvr_KeyCode button, Action<InputState> action)
        {
            if (ButtonBindings.ContainsKey(button))
            {
                ButtonBindings[button] -= action;
            }
        }

        public void Update()
        {
            CheckButtonBindings();
        }

        private void CheckButtonBindings()
        {
            foreach (KeyValuePair<Pvr_KeyCode, Action<InputState>> binding in ButtonBindings)
            {
                InputState inputState = GetButtonInputState(binding.Key);

                if (inputState == InputState.None)
                    continue;

                if (binding.Value != null)
                {
                    binding.Value(inputState);
                }
            }
        }

        public InputState GetButtonInputState(Pvr_KeyCode button)
        {
            // Down is checked before Up and Hold, so a press frame reports Down rather than Hold;
            // a key in none of these states yields None and gets no callback.
            if (Pvr_UnitySDKAPI.Controller.UPvr_GetKeyDown(button))
            {
                return InputState.Down;
            }
            if (Pvr_UnitySDKAPI.Controller.UPvr_GetKeyUp(button))
            {
                return InputState.Up;
            }
            if (Pvr_UnitySDKAPI.Controller.UPvr_GetKey(button))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }
    }
}
