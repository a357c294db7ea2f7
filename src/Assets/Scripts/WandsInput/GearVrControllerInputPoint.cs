/*
 * Turns Gear VR controller buttons into listener callbacks and reads both the right and left
 * tracked remotes. BindActions attaches the listener's primary, secondary and menu handlers to the
 * index trigger, touchpad and Back buttons. Each Update polls every bound button and invokes its
 * handlers when its state is not None. UnbindActions needs the same listener to remove them.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.WandsInput
{
    public class GearVrControllerInputPoint : IPlatformInput
    {
        private const OVRInput.Button PrimaryButton = OVRInput.Button.PrimaryIndexTrigger;
        private const OVRInput.Button SecondaryButton = OVRInput.Button.PrimaryTouchpad;
        private const OVRInput.Button MenuButton = OVRInput.Button.Back;

        /// <summary>
        /// Holds one multicast delegate per button. Binding a handler twice makes it fire twice,
        /// and removing the last handler leaves a null value that CheckButtonBindings skips.
        /// </summary>
        private readonly Dictionary<OVRInput.Button, Action<InputState>> ButtonBindings = new Dictionary<OVRInput.Button, Action<InputState>>();

        /// <summary>
        /// Reports this input system as usable while either tracked remote is connected.
        /// </summary>
        public bool IsCorrectInputSystem { get { return OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) || OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote); } }
        public AimInput Aim { get { return AimInput.Remote; } }
        public WandInput WandInput { get { return WandInput.Point; } }

        public void BindActions(IInputListener listener)
        {
            BindButton(PrimaryButton, listener.OnPrimaryInput);
            BindButton(SecondaryButton, listener.OnSecondaryInput);
            BindButton(MenuButton, listener.OnMenuInput);
        }

        public void UnbindActions(IInputListener listener)
        {
            UnbindButton(PrimaryButton, listener.OnPrimaryInput);
            UnbindButton(SecondaryButton, listener.OnSecondaryInput);
            UnbindButton(MenuButton, listener.OnMenuInput);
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
                // Unbinding a button that was never bound does nothing.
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
                if (state != InputState.None && pair.Value != null)
                {
                    pair.Value(state);
                }
            }
        }

        /// <summary>
        /// Either remote can produce the state, checked in the order Down, Up, Hold. For example, a
        /// Down on the left remote returns Down even while the right one is held.
        /// </summary>
        public InputState GetButtonInputState(OVRInput.Button button)
        {
            if (OVRInput.GetDown(button, OVRInput.Controller.RTrackedRemote) ||
                OVRInput.GetDown(button, OVRInput.Controller.LTrackedRemote))
            {
                return InputState.Down;
            }
            if (OVRInput.GetUp(button, OVRInput.Controller.RTrackedRemote) ||
                OVRInput.GetUp(button, OVRInput.Controller.LTrackedRemote))
            {
                return InputState.Up;
            }
            if (OVRInput.Get(button, OVRInput.Controller.RTrackedRemote) ||
                OVRInput.Get(button, OVRInput.Controller.LTrackedRemote))
            {
                return InputState.Hold;
            }
            return InputState.None;
        }
    }
}
