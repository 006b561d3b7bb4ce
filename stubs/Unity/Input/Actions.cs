// Stand-in of Unity (input system: actions): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Bindings are paths "&lt;Layout&gt;/control" (e.g. "&lt;Keyboard&gt;/enter",
    /// "&lt;Gamepad&gt;/leftStick", "&lt;Pointer&gt;/press"). The bound control with the largest
    /// actuation drives the action. Button controls: performed when it reaches 0.5, canceled when
    /// it drops below. Vector2 controls: performed on each change while non-zero, canceled at
    /// zero. Changes are seen only while enabled and only from device changes applied after
    /// Enable.
    /// </summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, double time) { this.action = action; this.time = time; }

            public InputAction action { get; }
            /// <summary>Time.realtimeSinceStartup when the change was applied.</summary>
            public double time { get; }
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }

        readonly List<(string layout, string control)> bindings = new List<(string, string)>();
        InputControl active;
        float floatValue;
        Vector2 vectorValue;
        bool on;
        int performedFrame = -1;

        public string name { get; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null) { this.name = name; }

        public void AddBinding(string path)
        {
            int close = path?.IndexOf('>') ?? -1;
            if (path == null || !path.StartsWith("<") || close < 0 || close + 2 > path.Length || path[close + 1] != '/')
                throw new ArgumentException($"Binding path '{path}' is not of the form <Layout>/control.");
            bindings.Add((path.Substring(1, close - 1), path.Substring(close + 2)));
        }

        public bool enabled => InputSystem.enabledActions.Contains(this);

        /// <summary>True in a frame where the action was performed at least once.</summary>
        public bool triggered => enabled && performedFrame == Time.frameCount;

        public void Enable()
        {
            InputSystem.Init();
            if (enabled) return;
            Clear();
            InputSystem.enabledActions.Add(this);
        }

        /// <summary>Raises canceled if the action was in progress.</summary>
        public void Disable()
        {
            if (!InputSystem.enabledActions.Remove(this)) return;
            bool wasOn = on;
            Clear();
            if (wasOn) Raise(canceled);
        }

        void Clear()
        {
            active = null;
            floatValue = 0f;
            vectorValue = Vector2.zero;
            on = false;
        }

        /// <summary>float for buttons, Vector2 for sticks and positions; default when not actuated.</summary>
        public T ReadValue<T>() where T : struct
        {
            if (active == null) return default;
            object value = active is Vector2Control ? vectorValue : floatValue;
            if (value is T t) return t;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from control '{active.path}' bound to action '{name}' (value type '{value.GetType().Name}').");
        }

        internal void Evaluate(InputDevice changed)
        {
            InputControl best = null;
            float bestMagnitude = 0f;
            bool bound = false;
            foreach (var (layout, control) in bindings)
                foreach (var device in InputSystem.devices)
                {
                    if (!device.IsLayout(layout) || !device.controls.TryGetValue(control, out var c)) continue;
                    bound |= device == changed;
                    float m = c.magnitude;
                    if (m > bestMagnitude) { best = c; bestMagnitude = m; }
                }
            if (!bound) return;

            bool wasOn = on;
            Vector2 oldVector = vectorValue;
            active = best;
            floatValue = best is ButtonControl ? bestMagnitude : 0f;
            vectorValue = best is Vector2Control v ? v.ReadValue() : Vector2.zero;
            on = best is Vector2Control ? bestMagnitude > 0f : bestMagnitude >= InputSystem.pressPoint;

            if (on && (!wasOn || (best is Vector2Control && vectorValue != oldVector)))
            {
                performedFrame = Time.frameCount;
                Raise(performed);
            }
            else if (!on && wasOn)
            {
                Raise(canceled);
            }
        }

        void Raise(Action<CallbackContext> handlers)
        {
            if (handlers is null) return;
            var context = new CallbackContext(this, Time.realtimeSinceStartup);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public override string ToString() => name;
    }

    /// <summary>
    /// A flat list of actions (no maps). Host side: AddAction(name, bindings...). Create with
    /// ScriptableObject.CreateInstance&lt;InputActionAsset&gt;().
    /// </summary>
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputAction> actionList = new List<InputAction>();
        bool assetEnabled;

        /// <summary>Case-insensitive; throws KeyNotFoundException for an unknown name.</summary>
        public InputAction this[string actionNameOrId]
        {
            get
            {
                foreach (var a in actionList)
                    if (string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return a;
                throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
            }
        }

        /// <summary>Stand-in host API; the action is enabled when the asset is.</summary>
        public InputAction AddAction(string actionName, params string[] bindings)
        {
            var action = new InputAction(actionName);
            foreach (var b in bindings) action.AddBinding(b);
            actionList.Add(action);
            if (assetEnabled) action.Enable();
            return action;
        }

        public new void Enable()
        {
            assetEnabled = true;
            foreach (var a in actionList) a.Enable();
        }

        public void Disable()
        {
            assetEnabled = false;
            foreach (var a in actionList) a.Disable();
        }
    }
}
