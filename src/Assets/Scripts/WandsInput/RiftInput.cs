/*
 * Turns Oculus Touch button and thumbstick readings into InputState events for an IInputListener.
 * BindActions maps the listener's callbacks to raw buttons and sticks according to which hand was
 * given as primary, and stores them as multicast delegates keyed by control. UnbindActions removes
 * the same pairs. Each Update polls every bound button, then every bound stick, and calls a
 * control's delegate only when its state is not None. Stick state carries over between calls in
 * PrevAxis, so Update must run once per frame for the Down and Up edges to come out right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;

namespace Assets.Scripts.WandsInput
{
  public class RiftInput : IPlatformInput
  {
    /// <summary>
    /// Hand chosen at construction. It decides the button and stick layout in BindActions and
    /// UnbindActions, the Aim reported, and which controller IsCorrectInputSystem checks for a
    /// connection.
    /// </summary>
    private readonly OVRInput.Controller PrimaryController;

    private const OVRInput.RawButton PrimaryButtonLeft = OVRInput.RawButton.LIndexTrigger;
    private const OVRInput.RawButton PrimaryButtonRight = OVRInput.RawButton.RIndexTrigger;
    private const OVRInput.RawButton PointButtonLeft = OVRInput.RawButton.LHandTrigger;
    private const OVRInput.RawButton PointButtonRight = OVRInput.RawButton.RHandTrigger;
    private const OVRInput.RawButton MenuButton = OVRInput.RawButton.Start;
    private const OVRInput.RawButton RecenterButtonLeft = OVRInput.RawButton.X;
    private const OVRInput.RawButton RecenterButtonRight = OVRInput.RawButton.A;

    private const OVRInput.RawAxis2D LeftThumbstick = OVRInput.RawAxis2D.LThumbstick;
    private const OVRInput.RawAxis2D RightThumbstick = OVRInput.RawAxis2D.RThumbstick;

    /// <summary>
    /// Last returned state for each stick binding, indexed by the binding's position in
    /// AxisBindings. The two slots match the two sticks that BindActions registers.
    /// </summary>
    private readonly InputState[] PrevAxis = new InputState[2];
    private readonly Dictionary<OVRInput.RawButton, Action<InputState>> ButtonBindings = new Dictionary<OVRInput.RawButton, Action<InputState>>();
    private readonly Dictionary<OVRInput.RawAxis2D, Action<InputState>> AxisBindings = new Dictionary<OVRInput.RawAxis2D, Action<InputState>>();

    public RiftInput(OVRInput.Controller primaryController)
    {
      PrimaryController = primaryController;
    }

    public bool IsCorrectInputSystem { get { return OVRInput.IsControllerConnected(PrimaryController); } }

    /// <summary>
    /// Any controller other than RTouch, including LTouch, reports left-hand aiming.
    /// </summary>
    public AimInput Aim { get { return PrimaryController == OVRInput.Controller.RTouch ? AimInput.RightHand : AimInput.LeftHand; } }

    public WandInput WandInput { get { return WandInput.Stick; } }
      
    public void BindActions(IInputListener listener)
    {
      // Menu is shared by both layouts. The other bindings swap sides so that the primary hand's
      // index trigger, grip and stick drive the primary callbacks.
      BindButton(MenuButton, listener.OnMenuInput);

      if (PrimaryController == OVRInput.Controller.LTouch)
      {
        BindButton(RecenterButtonRight, listener.OnRecenterInput);
        BindButton(PrimaryButtonLeft, listener.OnPrimaryInput);
        BindButton(PointButtonLeft, listener.OnPointTriggerInput);
        // The grip is bound twice, so one press fires both OnPointTriggerInput and OnTeleportInput
        // through the same multicast delegate.
        BindButton(PointButtonLeft, listener.OnTeleportInput);
        BindAxis(LeftThumbstick, listener.OnPrimaryAxisInput);
        BindAxis(RightThumbstick, listener.OnSecondaryAxisInput);
      }
      else
      {
        BindButton(RecenterButtonLeft, listener.OnRecenterInput);
        BindButton(PrimaryButtonRight, listener.OnPrimaryInput);
        BindButton(PointButtonRight, listener.OnPointTriggerInput);
        BindButton(PointButtonRight, listener.OnTeleportInput);
        BindAxis(LeftThumbstick, listener.OnSecondaryAxisInput);
        BindAxis(RightThumbstick, listener.OnPrimaryAxisInput);
      }
    }

    public void UnbindActions(IInputListener listener)
    {
      // Must remove exactly the pairs that BindActions added. A key whose last handler is removed
      // stays in the dictionary with a null value, which the Check methods skip.
      UnbindButton(MenuButton, listener.OnMenuInput);

      if (PrimaryController == OVRInput.Controller.LTouch)
      {
        UnbindButton(RecenterButtonRight, listener.OnRecenterInput);
        UnbindButton(PrimaryButtonLeft, listener.OnPrimaryInput);
        UnbindButton(PointButtonLeft, listener.OnPointTriggerInput);
        UnbindButton(PointButtonLeft, listener.OnTeleportInput);
        UnbindAxis(LeftThumbstick, listener.OnPrimaryAxisInput);
        UnbindAxis(RightThumbstick, listener.OnSecondaryAxisInput);
      }
      else
      {
        UnbindButton(RecenterButtonLeft, listener.OnRecenterInput);
        UnbindButton(PrimaryButtonRight, listener.OnPrimaryInput);
        UnbindButton(PointButtonRight, listener.OnPointTriggerInput);
        UnbindButton(PointButtonRight, listener.OnTeleportInput);
        UnbindAxis(LeftThumbstick, listener.OnSecondaryAxisInput);
        UnbindAxis(RightThumbstick, listener.OnPrimaryAxisInput);
      }
    }

    private void BindButton(OVRInput.RawButton button, Action<InputState> action)
    {
      // A second action for an existing button is appended to its delegate, so the handlers run in
      // the order they were bound.
      if (ButtonBindings.ContainsKey(button)) ButtonBindings[button] += action;
      else ButtonBindings.Add(button, action);
    }

    private void UnbindButton(OVRInput.RawButton button, Action<InputState> action)
    {
      // Unbinding a button that was never bound does nothing.
      if (ButtonBindings.ContainsKey(button)) ButtonBindings[button] -= action;
    }

    private void BindAxis(OVRInput.RawAxis2D axis, Action<InputState> action)
    {
      if (AxisBindings.ContainsKey(axis)) AxisBindings[axis] += action;
      else AxisBindings.Add(axis, action);
    }

    private void UnbindAxis(OVRInput.RawAxis2D axis, Action<InputState> action)
    {
      if (AxisBindings.ContainsKey(axis)) AxisBindings[axis] -= action;
    }

    public void Update()
    {
      CheckButtonBindings();
      CheckAxisBindings();
    }

    private void CheckButtonBindings()
    {
      for (var i = 0; i < ButtonBindings.Count; i++)
      {
        var binding = ButtonBindings.ElementAt(i);

        var state = GetButtonInputState(binding.Key);
        if (state == InputState.None) continue;

        if (binding.Value != null) binding.Value(state);
      }
    }

    private void CheckAxisBindings()
    {
      for (var i = 0; i < AxisBindings.Count; i++)
      {
        // Position i pairs this binding with its PrevAxis slot, so each slot follows the
        // dictionary's enumeration order.
        var binding = AxisBindings.ElementAt(i);

        var state = GetAxisInputState(binding.Key, PrevAxis[i]);
        // The result is stored even when it is None, so the next call can tell a fresh push from a
        // held one and send a single Up after release.
        PrevAxis[i] = state;

        if (state == InputState.None) continue;

        if (binding.Value != null) binding.Value(state);
      }
    }

    private InputState GetButtonInputState(OVRInput.RawButton button)
    {
      // Reads the button on either Touch controller. Down and Up take precedence over Hold on the
      // frame they occur.
      if (OVRInput.GetDown(button, OVRInput.Controller.Touch)) return InputState.Down;
      if (OVRInput.GetUp(button, OVRInput.Controller.Touch)) return InputState.Up;
      if (OVRInput.Get(button, OVRInput.Controller.Touch)) return InputState.Hold;

      return InputState.None;
    }

    private InputState GetAxisInputState(OVRInput.RawAxis2D axis, InputState prevState)
    {
      // Reads the stick from the active controller. Horizontal is tested before vertical, so a
      // diagonal such as (0.7, 0.7) yields AxisRight. Each direction needs a magnitude greater
      // than 0.5.
      var touchValue = OVRInput.Get(axis, OVRInput.Controller.Active);
      if (touchValue.x > 0.5f)
      {
        var state = InputState.AxisRight;
        // Down is added on the first frame in a new direction, so (0.8, 0) held over two frames
        // gives AxisRight|Down and then AxisRight.
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (touchValue.x < -0.5f)
      {
        var state = InputState.AxisLeft;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (touchValue.y > 0.5f)
      {
        var state = InputState.AxisUp;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      if (touchValue.y < -0.5f)
      {
        var state = InputState.AxisDown;
        if (!prevState.ContainsFlag(state)) state |= InputState.Down;

        return state;
      }

      // Back in the dead zone, one Up is sent after any deflection. The next call sees Up as the
      // previous state and returns None.
      if (prevState != InputState.None && prevState != InputState.Up) return InputState.Up;
      return InputState.None;
    }

  }

}
