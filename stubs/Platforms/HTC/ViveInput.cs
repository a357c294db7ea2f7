// Stand-in for the HTC Vive Input Utility (HTC.UnityPlugin.Vive): hand roles, connection, buttons and pad from a state table
// a test or the host sets. At each frame start the table is sampled and the registered press callbacks run (down, held, up).
using System;
using System.Collections.Generic;
using StandIns.Platforms;
using UnityEngine;

namespace HTC.UnityPlugin.Vive
{
    public enum HandRole
    {
        RightHand = 0,
        LeftHand = 1,
    }

    public enum ControllerButton
    {
        None = 0,
        Trigger = 1,
        Grip = 2,
        PadTouch = 3,
        Menu = 4,
    }

    public static class VivePose
    {
        private static readonly HashSet<HandRole> s_connected = new HashSet<HandRole>();

        static VivePose()
        {
            PlatformLoop.OnReset(s_connected.Clear);
        }

        public static void SetStandInConnected(HandRole role, bool connected)
        {
            if (connected)
            {
                s_connected.Add(role);
            }
            else
            {
                s_connected.Remove(role);
            }
        }

        public static bool IsConnected(HandRole role)
        {
            return s_connected.Contains(role);
        }
    }

    public static class ViveInput
    {
        private enum Phase { Down, Held, Up }

        private static readonly DeviceTable<(HandRole, ControllerButton), bool> s_buttons = new DeviceTable<(HandRole, ControllerButton), bool>();
        private static readonly DeviceTable<HandRole, Vector2> s_pad = new DeviceTable<HandRole, Vector2>();
        private static readonly List<KeyValuePair<(HandRole, ControllerButton, Phase), Action>> s_listeners = new List<KeyValuePair<(HandRole, ControllerButton, Phase), Action>>();

        static ViveInput()
        {
            PlatformLoop.EachFrame(RaisePresses);
            PlatformLoop.OnReset(s_listeners.Clear);
        }

        // ---- test/host knobs ----

        public static void SetStandInButton(HandRole role, ControllerButton button, bool pressed)
        {
            s_buttons.Set((role, button), pressed);
        }

        // ---- the SDK's members ----

        public static Vector2 GetPadTouchVector(HandRole role)
        {
            return s_pad.Now(role);
        }

        public static void AddPressDown(HandRole role, ControllerButton button, Action callback) { Add(role, button, Phase.Down, callback); }
        public static void AddPress(HandRole role, ControllerButton button, Action callback) { Add(role, button, Phase.Held, callback); }
        public static void AddPressUp(HandRole role, ControllerButton button, Action callback) { Add(role, button, Phase.Up, callback); }
        public static void RemovePressDown(HandRole role, ControllerButton button, Action callback) { Remove(role, button, Phase.Down, callback); }
        public static void RemovePress(HandRole role, ControllerButton button, Action callback) { Remove(role, button, Phase.Held, callback); }
        public static void RemovePressUp(HandRole role, ControllerButton button, Action callback) { Remove(role, button, Phase.Up, callback); }

        private static void Add(HandRole role, ControllerButton button, Phase phase, Action callback)
        {
            if (callback != null)
            {
                s_listeners.Add(new KeyValuePair<(HandRole, ControllerButton, Phase), Action>((role, button, phase), callback));
            }
        }

        private static void Remove(HandRole role, ControllerButton button, Phase phase, Action callback)
        {
            int index = s_listeners.FindIndex(l => l.Key == (role, button, phase) && l.Value == callback);
            if (index >= 0)
            {
                s_listeners.RemoveAt(index);
            }
        }

        private static void RaisePresses()
        {
            foreach (KeyValuePair<(HandRole role, ControllerButton button, Phase phase), Action> listener in s_listeners.ToArray())
            {
                (HandRole, ControllerButton) key = (listener.Key.role, listener.Key.button);
                bool due = listener.Key.phase == Phase.Down ? s_buttons.Down(key)
                    : listener.Key.phase == Phase.Up ? s_buttons.Up(key)
                    : s_buttons.IsSet(key);
                if (due && s_listeners.Contains(listener))
                {
                    listener.Value();
                }
            }
        }
    }
}
