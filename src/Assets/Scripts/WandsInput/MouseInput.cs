/*
 * Turns mouse buttons and the Escape key into InputState callbacks on a listener. BindActions
 * stores the listener's handlers per key in a dictionary of multicast delegates, and the caller's
 * Update, once per frame, polls each bound key and invokes its delegate with Down, Up or Hold.
 * UnbindActions removes those handlers again. IsCorrectInputSystem decides whether this source
 * applies on the current platform, and aiming always comes from the head.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Platform;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.WandsInput {
	
	public class MouseInput : IPlatformInput {

		const KeyCode PrimaryButton = KeyCode.Mouse0;
		const KeyCode SecondaryButton = KeyCode.Mouse1;
		const KeyCode MenuButton = KeyCode.Escape;

		/// <summary>
		/// One multicast delegate per key. Binding a listener twice adds its handler twice, and an
		/// unbind removes one copy. Removing the last handler leaves the key with a null value,
		/// which CheckButtonBindings skips.
		/// </summary>
		readonly Dictionary<KeyCode, Action<InputState>> ButtonBindings = new Dictionary<KeyCode, Action<InputState>>();
		
		/// <summary>
		/// Declines the Daydream preview case and a Rift with a gamepad or either Touch controller
		/// attached; every other case returns true.
		/// </summary>
		public bool IsCorrectInputSystem {
			get {
				// Using Instant Preview --> do not run
				if (GameControl.Instance.Platform.Type == PlatformType.Daydream && (GameControl.Instance.Platform as DaydreamPlatform).UsingInstantPreview) {
					return false;
				}
				// Rift and controllers are connected --> do not run
				if (GameControl.Instance.Platform.Type == PlatformType.Rift && (OVRInput.IsControllerConnected(OVRInput.Controller.Gamepad) || OVRInput.IsControllerConnected(OVRInput.Controller.RTouch) || OVRInput.IsControllerConnected(OVRInput.Controller.LTouch))) {
					return false;
				}
				return true;
			}
		}

		public AimInput Aim {
			get { return AimInput.Head; }
		}

		public WandInput WandInput {
			get { return WandInput.Point; }
		}

		public void BindActions(IInputListener listener) {
			BindButton(PrimaryButton,   listener.OnPrimaryInput);
			BindButton(SecondaryButton, listener.OnSecondaryInput);
			BindButton(MenuButton,      listener.OnMenuInput);
		}

		public void UnbindActions(IInputListener listener) {
			UnbindButton(PrimaryButton,   listener.OnPrimaryInput);
			UnbindButton(SecondaryButton, listener.OnSecondaryInput);
			UnbindButton(MenuButton,      listener.OnMenuInput);
		}

		void BindButton(KeyCode button, Action<InputState> action) {
			if (ButtonBindings.ContainsKey(button)) {
				ButtonBindings[button] += action;
			} else {
				ButtonBindings.Add(button, action);
			}
		}

		void UnbindButton(KeyCode button, Action<InputState> action) {
			if (ButtonBindings.ContainsKey(button)) {
				ButtonBindings[button] -= action;
			}
		}

		public void Update()
		{
			CheckButtonBindings();
		}

		void CheckButtonBindings()
		{
			// Keys that report None are skipped, so a listener hears nothing while a button is
			// idle.
			foreach (var pair in ButtonBindings) {
				InputState state = GetButtonInputState(pair.Key);
				if (state != InputState.None) {
					if (pair.Value != null) {
						pair.Value(state);
					}
				}
			}
		}

		/// <summary>
		/// Down and Up are tested before Hold because GetKey is also true in the frame a key goes
		/// down; this order reports that frame as Down, not Hold.
		/// </summary>
		public InputState GetButtonInputState(KeyCode button)
		{
			if (Input.GetKeyDown(button)) {
				return InputState.Down;
			} else if (Input.GetKeyUp(button)) {
				return InputState.Up;
			} else if (Input.GetKey(button)) {
				return InputState.Hold;
			} else {
				return InputState.None;
			}
		}
	}
}
