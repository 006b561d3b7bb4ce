// Stand-in of Unity (input system: devices): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A device with named controls (case-insensitive, child controls as "leftStick/up").
    /// Host side: Press / Release / Set queue a change that is applied at the start of the next
    /// frame (EngineLoop.EarlyUpdate), where it raises InputState.onChange and updates actions.
    /// </summary>
    public class InputDevice
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name => GetType().Name;
        public override string ToString() => name + ":/" + name;

        /// <summary>True when the layout (e.g. "Pointer" for a Mouse) is this type or a base.</summary>
        internal bool IsLayout(string layout)
        {
            for (var t = GetType(); t != typeof(object); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        internal T Add<T>(string controlName, T control) where T : InputControl
        {
            control.name = controlName;
            control.device = this;
            controls[controlName] = control;
            return control;
        }

        internal ButtonControl Button(string controlName) => Add(controlName, new ButtonControl());

        internal StickControl Stick(string controlName, bool fromButtons)
        {
            var s = Add(controlName, new StickControl());
            s.up = Button(controlName + "/up");
            s.down = Button(controlName + "/down");
            s.left = Button(controlName + "/left");
            s.right = Button(controlName + "/right");
            if (fromButtons)
            {
                s.source = () => new Vector2(s.right.stored - s.left.stored, s.up.stored - s.down.stored);
            }
            else
            {
                s.up.source = () => Math.Max(0f, s.stored.y);
                s.down.source = () => Math.Max(0f, -s.stored.y);
                s.left.source = () => Math.Max(0f, -s.stored.x);
                s.right.source = () => Math.Max(0f, s.stored.x);
            }
            return s;
        }

        T Settable<T>(string controlName) where T : InputControl
        {
            if (!controls.TryGetValue(controlName ?? "", out var c))
                throw new ArgumentException($"{name} has no control '{controlName}'.");
            bool derived = c is ButtonControl b ? b.source != null : ((Vector2Control)c).source != null;
            if (c is not T || derived)
                throw new ArgumentException($"Control '{controlName}' of {name} cannot be set to a {(typeof(T) == typeof(ButtonControl) ? "float" : "Vector2")}.");
            return (T)c;
        }

        public void Press(string control) => Set(control, 1f);
        public void Release(string control) => Set(control, 0f);

        public void Set(string control, float value)
        {
            var b = Settable<ButtonControl>(control);
            InputSystem.Queue(this, () => b.stored = value);
        }

        public void Set(string control, Vector2 value)
        {
            var v = Settable<Vector2Control>(control);
            InputSystem.Queue(this, () => v.stored = value);
        }
    }

    public class Keyboard : InputDevice
    {
        internal static Keyboard s_current;
        public static Keyboard current { get { InputSystem.Init(); return s_current; } }

        static readonly string[] keyNames =
        {
            "space", "enter", "tab", "escape", "backspace", "delete", "insert", "home", "end", "pageUp", "pageDown",
            "upArrow", "downArrow", "leftArrow", "rightArrow", "leftShift", "rightShift", "leftCtrl", "rightCtrl",
            "leftAlt", "rightAlt", "leftMeta", "rightMeta", "capsLock", "numpadEnter", "minus", "equals", "comma",
            "period", "slash", "backslash", "semicolon", "quote", "backquote", "leftBracket", "rightBracket",
        };

        public Keyboard()
        {
            foreach (var k in keyNames) Button(k);
            for (char c = 'a'; c <= 'z'; c++) Button(c.ToString());
            for (int i = 0; i <= 9; i++) { Button(i.ToString()); Button("numpad" + i); }
            for (int i = 1; i <= 12; i++) Button("f" + i);
        }
    }

    /// <summary>Mouse, pen and touchscreen: position, per-frame delta and press.</summary>
    public class Pointer : InputDevice
    {
        internal static Pointer s_current;
        /// <summary>The pointer device that was added or used last.</summary>
        public static Pointer current { get { InputSystem.Init(); return s_current; } }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }

        protected Pointer()
        {
            position = Add("position", new Vector2Control());
            delta = Add("delta", new Vector2Control());
            press = Button("press");
        }

        /// <summary>Host side: moves to a screen position next frame; delta adds up over the frame.</summary>
        public void Move(Vector2 to) => InputSystem.Queue(this, () => MoveNow(to));

        internal void MoveNow(Vector2 to)
        {
            delta.stored += to - position.stored;
            position.stored = to;
        }
    }

    /// <summary>"leftButton" is the same control as "press".</summary>
    public class Mouse : Pointer
    {
        internal new static Mouse s_current;
        public new static Mouse current { get { InputSystem.Init(); return s_current; } }

        public ButtonControl leftButton => press;
        public ButtonControl rightButton { get; }

        public Mouse()
        {
            controls["leftButton"] = press;
            rightButton = Button("rightButton");
        }
    }

    /// <summary>"tip" is the same control as "press".</summary>
    public class Pen : Pointer
    {
        internal new static Pen s_current;
        public new static Pen current { get { InputSystem.Init(); return s_current; } }

        public ButtonControl tip => press;

        public Pen() { controls["tip"] = press; }
    }

    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West,
        LeftStick, RightStick, LeftShoulder, RightShoulder, Start, Select, LeftTrigger, RightTrigger,
    }

    /// <summary>
    /// Controls: leftStick, rightStick (Vector2, with /up /down /left /right), dpad (its
    /// buttons dpad/up ... are set; the Vector2 follows), buttonSouth/East/West/North,
    /// leftShoulder, rightShoulder, leftTrigger, rightTrigger, start, select, leftStickPress,
    /// rightStickPress.
    /// </summary>
    public class Gamepad : InputDevice
    {
        internal static Gamepad s_current;
        public static Gamepad current { get { InputSystem.Init(); return s_current; } }

        static readonly string[] buttonNames =
        {
            "dpad/up", "dpad/down", "dpad/left", "dpad/right", "buttonNorth", "buttonEast", "buttonSouth", "buttonWest",
            "leftStickPress", "rightStickPress", "leftShoulder", "rightShoulder", "start", "select", "leftTrigger", "rightTrigger",
        };

        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        public ButtonControl this[GamepadButton button] => (ButtonControl)controls[buttonNames[(int)button]];

        public Gamepad()
        {
            leftStick = Stick("leftStick", false);
            rightStick = Stick("rightStick", false);
            Stick("dpad", true);
            foreach (var n in buttonNames.Where(n => !n.StartsWith("dpad/"))) Button(n);
        }
    }
}
