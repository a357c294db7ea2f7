// Stand-in for Oculus Utilities' OVRInput: controllers, buttons, touches and axes read from a state table a test or the host sets.
// The table is sampled at the start of each frame; GetDown/GetUp compare with the previous frame's sample.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns.Platforms;
using UnityEngine;

public static class OVRInput
{
    [Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 0x1,
        RTouch = 0x2,
        Touch = LTouch | RTouch,
        Remote = 0x4,
        Gamepad = 0x10,
        LTrackedRemote = 0x01000000,
        RTrackedRemote = 0x02000000,
        Active = unchecked((int)0x80000000),
        All = ~None,
    }

    [Flags]
    public enum Button
    {
        None = 0,
        Back = 0x20,
        PrimaryIndexTrigger = 0x2000,
        PrimaryTouchpad = 0x100000,
    }

    [Flags]
    public enum RawButton
    {
        None = 0,
        A = 0x1,
        X = 0x100,
        Start = 0x100000,
        LShoulder = 0x200,
        LIndexTrigger = 0x10000000,
        LHandTrigger = 0x20000000,
        RShoulder = 0x8,
        RIndexTrigger = 0x4000000,
        RHandTrigger = 0x8000000,
    }

    [Flags]
    public enum Touch
    {
        None = 0,
        PrimaryTouchpad = 0x400,
    }

    [Flags]
    public enum Axis2D
    {
        None = 0,
        PrimaryTouchpad = 0x4,
    }

    [Flags]
    public enum RawAxis2D
    {
        None = 0,
        LThumbstick = 0x1,
        RThumbstick = 0x4,
    }

    [Flags]
    public enum RawAxis1D
    {
        None = 0,
        LIndexTrigger = 0x1,
        RIndexTrigger = 0x4,
    }

    private enum Kind { Button, RawButton, Touch, Axis2D, RawAxis2D, RawAxis1D }

    private static readonly DeviceTable<(Kind kind, int bits, Controller controller), Vector2> s_state = new DeviceTable<(Kind, int, Controller), Vector2>();
    private static readonly HashSet<Controller> s_connected = new HashSet<Controller>();
    private static readonly Dictionary<Controller, KeyValuePair<Vector3, Quaternion>> s_poses = new Dictionary<Controller, KeyValuePair<Vector3, Quaternion>>();

    static OVRInput()
    {
        PlatformLoop.OnReset(() =>
        {
            s_connected.Clear();
            s_poses.Clear();
        });
    }

    // ---- test/host knobs ----

    public static void SetStandInConnected(Controller controller, bool connected)
    {
        if (connected)
        {
            s_connected.Add(controller);
        }
        else
        {
            s_connected.Remove(controller);
        }
    }

    public static void SetStandInButton(Button button, Controller controller, bool pressed) { Set(Kind.Button, (int)button, controller, pressed); }
    public static void SetStandInButton(RawButton button, Controller controller, bool pressed) { Set(Kind.RawButton, (int)button, controller, pressed); }
    public static void SetStandInAxis(RawAxis2D axis, Controller controller, Vector2 value) { s_state.Set((Kind.RawAxis2D, (int)axis, controller), value); }

    // ---- the SDK's members ----

    /// <summary>True when a connected controller overlaps the mask (Active means any connected controller).</summary>
    public static bool IsControllerConnected(Controller controller)
    {
        Controller mask = Mask(controller);
        return s_connected.Any(c => (c & mask) != 0);
    }

    public static Vector3 GetLocalControllerPosition(Controller controller)
    {
        KeyValuePair<Vector3, Quaternion> pose;
        return s_poses.TryGetValue(controller, out pose) ? pose.Key : Vector3.zero;
    }

    public static Quaternion GetLocalControllerRotation(Controller controller)
    {
        KeyValuePair<Vector3, Quaternion> pose;
        return s_poses.TryGetValue(controller, out pose) ? pose.Value : Quaternion.identity;
    }

    public static bool Get(Button button, Controller controller = Controller.Active) { return Pressed(s_state.Frame, Kind.Button, (int)button, controller); }
    public static bool Get(RawButton button, Controller controller = Controller.Active) { return Pressed(s_state.Frame, Kind.RawButton, (int)button, controller); }
    public static bool Get(Touch touch, Controller controller = Controller.Active) { return Pressed(s_state.Frame, Kind.Touch, (int)touch, controller); }
    public static Vector2 Get(Axis2D axis, Controller controller = Controller.Active) { return Value(Kind.Axis2D, (int)axis, controller); }
    public static Vector2 Get(RawAxis2D axis, Controller controller = Controller.Active) { return Value(Kind.RawAxis2D, (int)axis, controller); }
    public static float Get(RawAxis1D axis, Controller controller = Controller.Active) { return Value(Kind.RawAxis1D, (int)axis, controller).x; }

    public static bool GetDown(Button button, Controller controller = Controller.Active) { return Down(Kind.Button, (int)button, controller); }
    public static bool GetDown(RawButton button, Controller controller = Controller.Active) { return Down(Kind.RawButton, (int)button, controller); }
    public static bool GetDown(Touch touch, Controller controller = Controller.Active) { return Down(Kind.Touch, (int)touch, controller); }

    public static bool GetUp(Button button, Controller controller = Controller.Active) { return Down(Kind.Button, (int)button, controller, true); }
    public static bool GetUp(RawButton button, Controller controller = Controller.Active) { return Down(Kind.RawButton, (int)button, controller, true); }
    public static bool GetUp(Touch touch, Controller controller = Controller.Active) { return Down(Kind.Touch, (int)touch, controller, true); }

    private static void Set(Kind kind, int bits, Controller controller, bool pressed)
    {
        s_state.Set((kind, bits, controller), pressed ? new Vector2(1f, 0f) : Vector2.zero);
    }

    private static Controller Mask(Controller controller)
    {
        return (controller & Controller.Active) != 0 ? Controller.All : controller;
    }

    private static bool Pressed(IEnumerable<KeyValuePair<(Kind kind, int bits, Controller controller), Vector2>> sample, Kind kind, int bits, Controller controller)
    {
        Controller mask = Mask(controller);
        return sample.Any(e => e.Key.kind == kind && (e.Key.bits & bits) != 0 && (e.Key.controller & mask) != 0 && e.Value.x != 0f);
    }

    private static bool Down(Kind kind, int bits, Controller controller, bool up = false)
    {
        bool now = Pressed(s_state.Frame, kind, bits, controller);
        bool before = Pressed(s_state.PreviousFrame, kind, bits, controller);
        return up ? before && !now : now && !before;
    }

    private static Vector2 Value(Kind kind, int bits, Controller controller)
    {
        Controller mask = Mask(controller);
        foreach (KeyValuePair<(Kind kind, int bits, Controller controller), Vector2> e in s_state.Frame)
        {
            if (e.Key.kind == kind && (e.Key.bits & bits) != 0 && (e.Key.controller & mask) != 0 && (e.Value.x != 0f || e.Value.y != 0f))
            {
                return e.Value;
            }
        }

        return Vector2.zero;
    }
}
