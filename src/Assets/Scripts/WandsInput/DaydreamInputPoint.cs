/*
 * Turns Daydream controller button polling into InputState callbacks for a listener. BindActions
 * attaches the listener's primary and secondary handlers to the click and app buttons. Each Update
 * call polls every bound button and invokes its handlers whenever that button's state is not None.
 * UnbindActions must receive the same listener for its handlers to be removed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.WandsInput
{
    public class DaydreamInputPoint : IPlatformInput
    {
        private const InputButtons PrimaryButton = InputButtons.ActionMain;
        private const InputButtons SecondaryButton = InputButtons.ActionSecond;

        /// <summary>
        /// Holds one multicast delegate per logical button. Binding the same handler twice makes it
        /// fire twice per event, and removing the last handler leaves the key in place with a null
        /// value.
        /// </summary>
        private readonly Dictionary<InputButtons, Action<InputState>> ButtonBindings = new Dictionary<InputButtons, Action<InputState>>();

        public bool IsCorrectInputSystem { get { return true; } }
        public AimInput Aim { get { return AimInput.Remote; } }
        public WandInput WandInput { get { return WandInput.Point; } }

        public void BindActions(IInputListener listener)
        {
            BindButton(PrimaryButton, listener.OnPrimaryInput);
            BindButton(SecondaryButton, listener.OnSecondaryInput);
        }

        public void UnbindActions(IInputListener listener)
        {
            UnbindButton(PrimaryButton, listener.OnPrimaryInput);
            UnbindButton(SecondaryButton, listener.OnSecondaryInput);
        }

        private void BindButton(InputButtons button, Action<InputState> action)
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

        private void UnbindButton(InputButtons button, Action<InputState> action)
        {
            if (ButtonBindings.ContainsKey(button))
            {
                // Subtracting a handler that is not in the chain leaves the chain unchanged, and a
                // button that was never bound is skipped.
                ButtonBindings[button] -= action;
            }
        }

        public void Update()
        {
            CheckButtonBindings();
        }

        private void CheckButtonBindings()
        {
            foreach (var pair in ButtonBindings)
            {
                InputState state = GetButtonInputState(pair.Key);
                // The null check covers buttons whose handlers have all been unbound.
                if (state != InputState.None && pair.Value != null)
                {
                    pair.Value(state);
                }
            }
        }

        /// <summary>
        /// States are checked in the order Down, Up, Hold, so a press frame returns Down even
        /// though the button also reads as held. Any button other than the two constants returns
        /// None.
        /// </summary>
        public InputState GetButtonInputState(InputButtons button)
        {
            if ((button == PrimaryButton && GvrControllerInput.ClickButtonDown) ||
                (button == SecondaryButton && GvrControllerInput.AppButtonDown))
            {
                return InputState.Down;
            }
            if ((button == PrimaryButton && GvrControllerInput.ClickButtonUp) ||
                 (button == SecondaryButton && GvrControllerInput.AppButtonUp))
            {
                return InputState.Up;
            }
            if ((button == PrimaryButton && GvrControllerInput.ClickButton) ||
                 (button == SecondaryButton && GvrControllerInput.AppButton))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }
    }
}
