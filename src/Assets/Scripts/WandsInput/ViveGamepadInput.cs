/*
 * Turns gamepad input, read through InControl's active device, into InputState events for an
 * IInputListener, for use when no Vive hand controllers are tracked. BindActions registers the
 * listener's callbacks under single buttons, two-button pairs and stick axis pairs, each kind in
 * its own dictionary of multicast delegates. UnbindActions removes them. Update polls single
 * buttons, then sticks, then button pairs, and calls a binding's delegate only for states other
 * than None. Stick states persist in PreviousAxis2DState between calls, so Update should run once
 * per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using InControl;
using HTC.UnityPlugin.Vive;

namespace Assets.Scripts.WandsInput
{
  public class ViveGamepadInput : IPlatformInput
  {
    private const InputControlType Menu = InputControlType.Start;
    private const InputControlType Recenter = InputControlType.Action1; //A

    /// <summary>
    /// Last returned state for each stick binding, indexed by position in Axis2DBindings. It is
    /// sized for the two sticks that BindActions registers.
    /// </summary>
    private readonly InputState[] PreviousAxis2DState = new InputState[2];

    /// <summary>
    /// Either the bumper or the trigger on one side drives a single action. These arrays are
    /// dictionary keys compared by reference, so binding and unbinding must pass these same
    /// instances.
    /// </summary>
    private readonly InputControlType[] Primary = new[] {InputControlType.RightBumper, InputControlType.RightTrigger};
    private readonly InputControlType[] Teleport = new[] {InputControlType.LeftBumper, InputControlType.LeftTrigger};
    /// <summary>
    /// Each axis pair lists the X control and then the Y control, as GetAxis2DInputState expects.
    /// </summary>
    private readonly InputControlType[] LeftAxis = new[] {InputControlType.LeftStickX, InputControlType.LeftStickY};
    private readonly InputControlType[] RightAxis = new[] {InputControlType.RightStickX, InputControlType.RightStickY};

    private readonly Dictionary<InputControlType, Action<InputState>> ButtonBindings = new Dictionary<InputControlType, Action<InputState>>();
    private readonly Dictionary<InputControlType[], Action<InputState>> ButtonCombinationBindings = new Dictionary<InputControlType[], Action<InputState>>();
    private readonly Dictionary<InputControlType[], Action<InputState>> Axis2DBindings = new Dictionary<InputControlType[], Action<InputState>>();
    
    /// <summary>
    /// Cached device, replaced in GetButtonInputState whenever InControl's active device changes.
    /// </summary>
    private InputDevice inputDevice = InputManager.ActiveDevice;

    public bool IsCorrectInputSystem
    {
      // True only when neither Vive hand pose is connected.
      get { return !VivePose.IsConnected(HandRole.LeftHand) && !VivePose.IsConnected(HandRole.RightHand); }
    }

    public AimInput Aim { get { return AimInput.Head; } }

    public WandInput WandInput { get { return WandInput.Stick; } }

    public void BindActions(IInputListener listener)
    {
      BindButton(Menu, listener.OnMenuInput);
      BindButton(Recenter, listener.OnRecenterInput);
      BindButtonCombination(Primary, listener.OnPrimaryInput);
      BindButtonCombination(Teleport, listener.OnTeleportInput);
      // The left stick feeds the primary axis callback and the right stick the secondary one,
      // whatever the handedness.
      BindAxis(LeftAxis, listener.OnPrimaryAxisInput);
      BindAxis(RightAxis, listener.OnSecondaryAxisInput);
    }

    public void UnbindActions(IInputListener listener)
    {
      // Mirrors BindActions. A key left with no handlers keeps a null delegate, which the Check
      // methods skip.
      UnbindButton(Menu, listener.OnMenuInput);
      UnbindButton(Recenter, listener.OnRecenterInput);
      UnbindButtonCombination(Primary, listener.OnPrimaryInput);
      UnbindButtonCombination(Teleport, listener.OnTeleportInput);
      UnbindAxis(LeftAxis, listener.OnPrimaryAxisInput);
      UnbindAxis(RightAxis, listener.OnSecondaryAxisInput);
    }

    private void BindButton(InputControlType button, Action<InputState> action)
    {
      if (ButtonBindings.ContainsKey(button)) ButtonBindings[button] += action;
      else ButtonBindings.Add(button, action);
    }

    private void UnbindButton(InputControlType button, Action<InputState> action)
    {
      if (ButtonBindings.ContainsKey(button)) ButtonBindings[button] -= action;
    }

    private void BindButtonCombination(InputControlType[] buttonCombination, Action<InputState> action)
    {
      // Lookup uses array reference equality, so a new array holding the same buttons would add a
      // separate binding.
      if (ButtonCombinationBindings.ContainsKey(buttonCombination)) ButtonCombinationBindings[buttonCombination] += action;
      else ButtonCombinationBindings.Add(buttonCombination, action);
    }

    private void UnbindButtonCombination(InputControlType[] buttonCombination, Action<InputState> action)
    {
      if (ButtonCombinationBindings.ContainsKey(buttonCombination)) ButtonCombinationBindings[buttonCombination] -= action;
    }

    private void BindAxis(InputControlType[] axis, Action<InputState> action)
    {
      if (Axis2DBindings.ContainsKey(axis)) Axis2DBindings[axis] += action;
      else Axis2DBindings.Add(axis, action);
    }

    private void UnbindAxis(InputControlType[] axis, Action<InputState> action)
    {
      if (Axis2DBindings.ContainsKey(axis)) Axis2DBindings[axis] -= action;
    }

    public void Update()
    {
      CheckButtonBindings();
      CheckAxisBindings();
      // Button pairs are polled after the sticks. Each pair reads both of its buttons fresh on
      // this call.
      CheckButtonCombinationBindings();
    }

    private void CheckButtonBindings()
    {
      foreach (var item in ButtonBindings)
      {
        var state = GetButtonInputState(item.Key);
        if (state == InputState.None) continue;

        if (item.Value != null) item.Value(state);
      }
    }

    private void CheckButtonCombinationBindings()
    {
      foreach (var item in ButtonCombinationBindings)
      {
        var combination = item.Key;
        // Only the first two entries of a combination are read.
        var state1 = GetButtonInputState(combination[0]);
        var state2 = GetButtonInputState(combination[1]);
        var state = GetPrioritizedInputState(state1, state2);

        if (state == InputState.None) continue;

        if (item.Value != null) item.Value(state);
      }
    }

    private void CheckAxisBindings()
    {
      for (var i = 0; i < Axis2DBindings.Count; i++)
      {
        var binding = Axis2DBindings.ElementAt(i);
        // Position i ties this binding to its PreviousAxis2DState slot. The state is stored even
        // when it is None, so first-push and release edges can be detected.
        var state = GetAxis2DInputState(binding.Key, PreviousAxis2DState[i]);
        PreviousAxis2DState[i] = state;

        if (state == InputState.None) continue;

        if (binding.Value != null) binding.Value(state);
      }
    }

    public InputState GetButtonInputState(InputControlType button)
    {
      // Follows InControl's currently active device, so a switch of gamepads is picked up before
      // reading.
      if(inputDevice != InputManager.ActiveDevice) {
        inputDevice = InputManager.ActiveDevice;
      }
      // Pressed and released edges take precedence over the held level on the frame they occur.
      if(inputDevice.GetControl(button).WasPressed) return InputState.Down;
      if(inputDevice.GetControl(button).WasReleased) return InputState.Up;
      if(inputDevice.GetControl(button)) return InputState.Hold;

      return InputState.None;
    }

    public InputState GetAxis2DInputState(InputControlType[] axis, InputState prevState)
    {
      // Reads from the active device directly, not from the cached one.
      var valueX = InputManager.ActiveDevice.GetControl(axis[0]);
      var valueY = InputManager.ActiveDevice.GetControl(axis[1]);

      // Horizontal is tested before vertical, so (0.7, 0.7) gives AxisRight. Down is added only
      // when the previous state lacked this direction, giving AxisRight|Down and then AxisRight
      // while the stick is held.
      if (valueX > 0.5f)
      {
        var state = InputState.AxisRight;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (valueX < -0.5f)
      {
        var state = InputState.AxisLeft;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (valueY > 0.5f)
      {
        var state = InputState.AxisUp;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (valueY < -0.5f)
      {
        var state = InputState.AxisDown;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      // After release one Up is returned. Once the stored state is Up, the following calls return
      // None.
      if(prevState != InputState.None && prevState != InputState.Up) return InputState.Up;
      return InputState.None;
    }

    private InputState GetPrioritizedInputState(InputState state1, InputState state2)
    {
      // Merges the two button states into one result per call. Hold is checked first, then an axis
      // flag from either input, then Up, then Down.
      var state = state1 | state2;

      if(InputState.Hold.ContainsFlag(state)) return InputState.Hold;
      if(InputState.Axis.ContainsFlag(state1)) return state1;
      if(InputState.Axis.ContainsFlag(state2)) return state2;
      if(InputState.Up.ContainsFlag(state)) return InputState.Up;
      if(InputState.Down.ContainsFlag(state)) return InputState.Down;
      return InputState.None;
    }
  }
}
