// Stand-in of Unity (input system: device registry, event queue, InputState): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Stand-in only. Starts (and after each EngineLoop.Reset restarts) with a Keyboard and a
    /// Mouse; the host adds a Gamepad, Pen or Touchscreen with AddDevice. Queued device changes
    /// are applied in order at EngineLoop.EarlyUpdate: each one makes its device current, raises
    /// InputState.onChange and updates the enabled actions bound to that device.
    /// </summary>
    public static class InputSystem
    {
        internal const float pressPoint = 0.5f;

        static bool initialized;
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        static readonly List<(InputDevice device, Action apply)> queue = new List<(InputDevice, Action)>();

        internal static void Init()
        {
            if (initialized) return;
            initialized = true;
            EngineLoop.EarlyUpdate += Commit;
            EngineLoop.OnReset += ResetState;
            ResetState();
        }

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            Init();
            var device = new T();
            devices.Add(device);
            MakeCurrent(device);
            return device;
        }

        static void MakeCurrent(InputDevice device)
        {
            switch (device)
            {
                case Keyboard k: Keyboard.s_current = k; break;
                case Gamepad g: Gamepad.s_current = g; break;
                case Mouse m: Mouse.s_current = m; break;
                case Pen p: Pen.s_current = p; break;
                case Touchscreen t: Touchscreen.s_current = t; break;
            }
            if (device is Pointer pointer) Pointer.s_current = pointer;
        }

        internal static void Queue(InputDevice device, Action apply)
        {
            Init();
            if (!devices.Contains(device)) throw new InvalidOperationException($"{device} is not added (InputSystem.AddDevice).");
            queue.Add((device, apply));
        }

        static void Commit()
        {
            foreach (var p in devices.OfType<Pointer>()) p.delta.stored = Vector2.zero;
            foreach (var t in devices.OfType<Touchscreen>()) t.BeginFrame();
            var events = queue.ToArray();
            queue.Clear();
            foreach (var (device, apply) in events)
            {
                    apply();
                MakeCurrent(device);
                InputState.Raise(device);
                foreach (var action in enabledActions.ToArray()) action.Evaluate(device);
            }
            Touch.Rebuild();
        }

        static void ResetState()
        {
            devices.Clear();
            enabledActions.Clear();
            queue.Clear();
            Keyboard.s_current = null; Mouse.s_current = null; Pen.s_current = null;
            Gamepad.s_current = null; Touchscreen.s_current = null; Pointer.s_current = null;
            EnhancedTouchSupport.count = 0;
            Touch.Rebuild();
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>Stand-in: only tells whether the event carried state (always true here).</summary>
    public struct InputEventPtr
    {
        readonly bool isValid;
        internal InputEventPtr(bool isValid) { this.isValid = isValid; }
        public bool valid => isValid;
    }

    public static class InputState
    {
        /// <summary>Raised for each device change applied at the start of a frame.</summary>
        public static event Action<InputDevice, InputEventPtr> onChange;

        internal static void Raise(InputDevice device)
        {
            if (onChange is null) return;
            foreach (Action<InputDevice, InputEventPtr> h in onChange.GetInvocationList())
            {
                try { h(device, new InputEventPtr(true)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
