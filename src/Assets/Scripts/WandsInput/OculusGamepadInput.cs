/*
 * Turns Oculus gamepad buttons, triggers and thumbsticks into InputState callbacks on a listener.
 * Three dictionaries of multicast delegates hold plain buttons, shoulder/trigger pairs and sticks;
 * BindActions fills them and Update polls all three each frame. Triggers and sticks give only
 * analog values, so those paths keep the previous frame's state and derive Down, Hold and Up from
 * threshold crossings. A shoulder button and its trigger drive one action, and their two states
 * are merged into a single one by priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.WandsInput {
	
	/// <summary>
	/// Pairs a digital button with an analog trigger for one action. With no Equals override it is
	/// a dictionary key by reference, and PreviousAxisInputState carries the trigger's state from
	/// one frame to the next.
	/// </summary>
	public class ButtonAxisCombination {

		public readonly OVRInput.RawButton Button;
		public readonly OVRInput.RawAxis1D Axis;
		public InputState PreviousAxisInputState { get; set; }

		public ButtonAxisCombination(OVRInput.RawButton button, OVRInput.RawAxis1D axis) {
			Button = button;
			Axis = axis;
			PreviousAxisInputState = InputState.None;
		}
	}

	public class OculusGamepadInput : IPlatformInput {

		const OVRInput.RawButton Menu      = OVRInput.RawButton.Start;
		const OVRInput.RawButton Recenter  = OVRInput.RawButton.A;

		const OVRInput.RawAxis2D PrimaryThumbstick   = OVRInput.RawAxis2D.LThumbstick;
		const OVRInput.RawAxis2D SecondaryThumbstick = OVRInput.RawAxis2D.RThumbstick;

		/// <summary>
		/// One slot per bound stick, addressed by the stick's position in Axis2DBindings; the two
		/// slots match the two sticks bound in BindActions.
		/// </summary>
		readonly InputState[] PreviousAxis2DState = new InputState[2];

		/// <summary>
		/// Right shoulder or right trigger feeds the primary action; the left pair feeds teleport.
		/// </summary>
		readonly ButtonAxisCombination Primary = new ButtonAxisCombination(OVRInput.RawButton.RShoulder, OVRInput.RawAxis1D.RIndexTrigger);
		readonly ButtonAxisCombination Teleport = new ButtonAxisCombination(OVRInput.RawButton.LShoulder, OVRInput.RawAxis1D.LIndexTrigger);
		
		readonly Dictionary<OVRInput.RawButton, Action<InputState>> ButtonBindings = new Dictionary<OVRInput.RawButton, Action<InputState>>();
		readonly Dictionary<ButtonAxisCombination, Action<InputState>> ButtonAxisBindings = new Dictionary<ButtonAxisCombination, Action<InputState>>();
		readonly Dictionary<OVRInput.RawAxis2D, Action<InputState>> Axis2DBindings = new Dictionary<OVRInput.RawAxis2D, Action<InputState>>();

		/// <summary>
		/// Reports true only while a gamepad is connected.
		/// </summary>
		public bool IsCorrectInputSystem {
			get { return OVRInput.IsControllerConnected(OVRInput.Controller.Gamepad); }
		}

		public AimInput Aim {
			get { return AimInput.Head; }
		}

		public WandInput WandInput {
			get { return WandInput.Stick; }
		}

		public void BindActions(IInputListener listener) {
			BindButton(Menu,     listener.OnMenuInput);
			BindButton(Recenter, listener.OnRecenterInput);
			BindButtonAxis(Primary, listener.OnPrimaryInput);
			BindButtonAxis(Teleport, listener.OnTeleportInput);
			BindAxis(PrimaryThumbstick,   listener.OnPrimaryAxisInput);
			BindAxis(SecondaryThumbstick, listener.OnSecondaryAxisInput);
		}

		public void UnbindActions(IInputListener listener) {
			UnbindButton(Menu,     listener.OnMenuInput);
			UnbindButton(Recenter, listener.OnRecenterInput);
			UnbindButtonAxis(Primary, listener.OnPrimaryInput);
			UnbindButtonAxis(Teleport, listener.OnTeleportInput);
			UnbindAxis(PrimaryThumbstick,   listener.OnPrimaryAxisInput);
			UnbindAxis(SecondaryThumbstick, listener.OnSecondaryAxisInput);
		}

		void BindButton(OVRInput.RawButton button, Action<InputState> action) {
			if (ButtonBindings.ContainsKey(button)) {
				ButtonBindings[button] += action;
			} else {
				ButtonBindings.Add(button, action);
			}
		}

		void UnbindButton(OVRInput.RawButton button, Action<InputState> action) {
			if (ButtonBindings.ContainsKey(button)) {
				ButtonBindings[button] -= action;
			}
		}

		void BindButtonAxis(ButtonAxisCombination buttonAxis, Action<InputState> action) {
			if (ButtonAxisBindings.ContainsKey(buttonAxis)) {
				ButtonAxisBindings[buttonAxis] += action;
			} else {
				ButtonAxisBindings.Add(buttonAxis, action);
			}
		}

		void UnbindButtonAxis(ButtonAxisCombination buttonAxis, Action<InputState> action) {
			if (ButtonAxisBindings.ContainsKey(buttonAxis)) {
				ButtonAxisBindings[buttonAxis] -= action;
			}
		}

		void BindAxis(OVRInput.RawAxis2D axis, Action<InputState> action) {
			if (Axis2DBindings.ContainsKey(axis)) {
				Axis2DBindings[axis] += action;
			} else {
				Axis2DBindings.Add(axis, action);
			}
		}

		void UnbindAxis(OVRInput.RawAxis2D axis, Action<InputState> action) {
			if (Axis2DBindings.ContainsKey(axis)) {
				Axis2DBindings[axis] -= action;
			}
		}

		public void Update()
		{
			CheckButtonBindings();
			CheckAxisBindings();
			CheckButtonAxisBindings();
		}

		void CheckButtonBindings()
		{
			foreach (var pair in ButtonBindings) {
				InputState state = GetButtonInputState(pair.Key);
				if (state != InputState.None) {
					if (pair.Value != null) {
						pair.Value(state);
					}
				}
			}
		}

		void CheckButtonAxisBindings()
		{
			foreach (var pair in ButtonAxisBindings) {
				ButtonAxisCombination key = pair.Key;
				InputState buttonState = GetButtonInputState(key.Button);
				InputState axisState = GetAxis1DInputState(key.Axis, key.PreviousAxisInputState);
				// Stored every frame, even when the merged result is None, so the next frame can
				// tell a new press from a held one.
				key.PreviousAxisInputState = axisState;

				InputState combination = GetPrioritizedInputState(buttonState, axisState);		// Priority determines which value takes precedence if both buttons are pressed
				if (combination != InputState.None) {
					if (pair.Value != null) {
						pair.Value(combination);
					}
				}
			}
		}

		void CheckAxisBindings()
		{
			// An index loop with ElementAt keeps i in step with the PreviousAxis2DState slot for
			// the same stick.
			for (int i = 0; i < Axis2DBindings.Count; i++) {
				var pair = Axis2DBindings.ElementAt(i);
				InputState state = GetAxis2DInputState(pair.Key, PreviousAxis2DState[i]);
				PreviousAxis2DState[i] = state;
				if (state != InputState.None) {
					if (pair.Value != null) {
						pair.Value(state);
					}
				}
			}
		}
			
		public InputState GetButtonInputState(OVRInput.RawButton button)
		{
			if (OVRInput.GetDown(button, OVRInput.Controller.Gamepad)) {
				return InputState.Down;
			} else if (OVRInput.GetUp(button, OVRInput.Controller.Gamepad)) {
				return InputState.Up;
			} else if (OVRInput.Get(button, OVRInput.Controller.Gamepad)) {
				return InputState.Hold;
			} else {
				return InputState.None;
			}
		}

		/// <summary>
		/// Edge detection over a 0.2 threshold. Trace: with prev None, a value of 0.5 gives Down.
		/// The next frame at 0.5 gives Hold, and a drop to 0.1 gives Up. One more frame at 0.1
		/// gives None, so Up is reported exactly once per release.
		/// </summary>
		public InputState GetAxis1DInputState(OVRInput.RawAxis1D axis, InputState prevState)
		{
			float value = OVRInput.Get(axis, OVRInput.Controller.Gamepad);
			if (value > 0.2f) {
				// Axis was pressed
				if (prevState == InputState.None || prevState == InputState.Up) {
					return InputState.Down;
				} else {
					return InputState.Hold;
				}
			} else {
				// Axis was released
				if (prevState == InputState.None || prevState == InputState.Up) {
					return InputState.None;
				} else {
					return InputState.Up;
				}
			}
		}

		/// <summary>
		/// Only one direction is reported per frame, tested right, left, up, down, with a 0.5
		/// threshold. So x 0.7 with y 0.7 reports AxisRight. Down is added when
		/// prevState.ContainsFlag does not report the same direction. Trace: prev None and x 0.8
		/// give AxisRight|Down; the next frame at x 0.8 gives AxisRight alone. A swing straight
		/// from right to left gives AxisLeft|Down with no Up between. Back in the centre, Up comes
		/// once after any state other than None or Up.
		/// </summary>
		public InputState GetAxis2DInputState(OVRInput.RawAxis2D axis, InputState prevState)
		{
			Vector2 value = OVRInput.Get(axis, OVRInput.Controller.Gamepad);
			if (value.x > 0.5f) {
				InputState state = InputState.AxisRight;
				if (!prevState.ContainsFlag(state)) {
					state |= InputState.Down;
				}
				return state;
			} else if (value.x < -0.5f) {
				InputState state = InputState.AxisLeft;
				if (!prevState.ContainsFlag(state)) {
					state |= InputState.Down;
				}
				return state;
			} else if (value.y > 0.5f) {
				InputState state = InputState.AxisUp;
				if (!prevState.ContainsFlag(state)) {
					state |= InputState.Down;
				}
				return state;
			} else if (value.y < -0.5f) {
				InputState state = InputState.AxisDown;
				if (!prevState.ContainsFlag(state)) {
					state |= InputState.Down;
				}
				return state;
			} else {
				if (prevState == InputState.None || prevState == InputState.Up) {
					return InputState.None;
				} else {
					return InputState.Up;
				}
			}
		}

		/// <summary>
		/// Merges a shoulder button's state with its trigger's state in the order of the existing
		/// comment. A stick direction from either side is returned whole, so its Down flag
		/// survives. Up outranks Down, so a frame where one input releases and the other presses
		/// yields Up.
		/// </summary>
		InputState GetPrioritizedInputState(InputState state1, InputState state2)
		{
			InputState combination = state1 | state2;

			// Priority is:	 Hold 	   ->	 Axis	 ->      Up	   ->	  Down    ->	 None
			if (InputState.Hold.ContainsFlag(combination)) {
				return InputState.Hold;
			} else if (InputState.Axis.ContainsFlag(state1)) {
				return state1;
			} else if (InputState.Axis.ContainsFlag(state2)) {
				return state2;
			} else if (InputState.Up.ContainsFlag(combination)) {
				return InputState.Up;
			} else if (InputState.Down.ContainsFlag(combination)) {
				return InputState.Down;
			} else {
				return InputState.None;
			}
		}
	}
}
