// Stand-in of Unity (input system: controls): not the real engine; only what src/ uses.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>One named control of a device: a key, a button, a stick, a position.</summary>
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => "/" + device.name + "/" + name;

        /// <summary>Actuation used to pick the control that drives an action.</summary>
        internal abstract float magnitude { get; }

        public override string ToString() => GetType().Name + ":" + path;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Value 0..1; pressed from the default press point (0.5) up.</summary>
    public class ButtonControl : InputControl
    {
        internal float stored;
        internal Func<float> source; // set for derived buttons (stick directions)

        public float ReadValue() => source != null ? source() : stored;
        public bool isPressed => ReadValue() >= InputSystem.pressPoint;
        internal override float magnitude => ReadValue();
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 stored;
        internal Func<Vector2> source; // set when derived (d-pad from its buttons)

        public Vector2 ReadValue() => source != null ? source() : stored;
        internal override float magnitude => ReadValue().magnitude;
    }

    /// <summary>
    /// A stick (value set, directions derived from it) or, in this stand-in, also the d-pad
    /// (directions set, value derived from them).
    /// </summary>
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; internal set; }
        public ButtonControl down { get; internal set; }
        public ButtonControl left { get; internal set; }
        public ButtonControl right { get; internal set; }
    }
}
