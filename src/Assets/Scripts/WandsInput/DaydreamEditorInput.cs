/*
 * Maps GVR controller input to the game's main and second action buttons, always reporting remote
 * aim and point wand input. Listeners bind their primary and secondary handlers per button into a
 * dictionary of combined delegates. Each Update polls every bound button and invokes its delegate
 * with Down, Up or Hold, skipping buttons with no activity that frame.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Wand;

using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class DaydreamEditorInput : IPlatformInput
    {
        private const InputButtons PrimaryButton = InputButtons.ActionMain;
        private const InputButtons SecondaryButton = InputButtons.ActionSecond;

        /// <summary>
        /// Each button holds one combined delegate. Unbinding subtracts from it, which can leave a
        /// null value that the dispatch loop tolerates.
        /// </summary>
        private readonly Dictionary<InputButtons, Action<InputState>> ButtonBindings = new Dictionary<InputButtons, Action<InputState>>();

        /// <summary>
        /// Always reports itself as the correct input system.
        /// </summary>
        public bool IsCorrectInputSystem => true;
        public AimInput Aim => AimInput.Remote;
        public WandInput WandInput => WandInput.Point;

        public void BindActions(IInputListener listener)
        {
            BindButton(InputButtons.ActionMain, listener.OnPrimaryInput);
            BindButton(InputButtons.ActionSecond, listener.OnSecondaryInput);
        }

        public void UnbindActions(IInputListener listener)
        {
            UnbindButton(InputButtons.ActionMain, listener.OnPrimaryInput);
            UnbindButton(InputButtons.ActionSecond, listener.OnSecondaryInput);
        }

        private void BindButton(InputButtons button, Action<InputState> action)
        {
            // Adding to an existing key combines delegates, so binding the same listener twice
            // calls it twice.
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
            // Unbinding a button that was never bound is ignored.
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
            // Every bound button is polled on each call, including ones whose delegate has been
            // emptied.
            foreach (var binding in ButtonBindings)
            {
                var currState = GetButtonInputState(binding.Key);
                if (currState == InputState.None)
                {
                    continue;
                }

                binding.Value?.Invoke(currState);
            }
        }

        /// <summary>
        /// Touch maps to the primary button and the app button to the secondary; any other button
        /// returns None. The checks run in the order Down, Up, Hold, so a frame with both a press
        /// edge and a held state reports Down.
        /// </summary>
        public InputState GetButtonInputState(InputButtons button)
        {
            if ((button == PrimaryButton && GvrController.TouchDown) || (button == SecondaryButton && GvrController.AppButtonDown))
            {
                return InputState.Down;
            }
            if ((button == PrimaryButton && GvrController.TouchUp) || (button == SecondaryButton && GvrController.AppButtonUp))
            {
                return InputState.Up;
            }
            if ((button == PrimaryButton && GvrController.IsTouching) || (button == SecondaryButton && GvrController.AppButton))
            {
                return InputState.Hold;
            }

            return InputState.None;
        }
    }
}
