// Stand-in of Unity (input system: touchscreen, TouchPhase, EnhancedTouch): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    /// <summary>
    /// Host side: BeginTouch / MoveTouch / EndTouch (applied next frame). position follows the
    /// touch changed last, press is held while any touch is down.
    /// </summary>
    public class Touchscreen : Pointer
    {
        internal new static Touchscreen s_current;
        public new static Touchscreen current { get { InputSystem.Init(); return s_current; } }

        internal class Record
        {
            public int id;
            public Vector2 position, start, delta;
            public double startTime;
            public TouchPhase phase;
            public bool tap;
        }

        internal readonly List<Record> touches = new List<Record>();
        int nextId = 1;

        /// <summary>Returns the new touch's id.</summary>
        public int BeginTouch(Vector2 position)
        {
            int id = nextId++;
            InputSystem.Queue(this, () =>
            {
                touches.Add(new Record { id = id, position = position, start = position, startTime = Time.realtimeSinceStartup, phase = TouchPhase.Began });
                Changed(position);
            });
            return id;
        }

        public void MoveTouch(int id, Vector2 position) => InputSystem.Queue(this, () =>
        {
            var r = touches.Find(t => t.id == id && t.phase != TouchPhase.Ended);
            if (r is null) return;
            r.delta += position - r.position;
            r.position = position;
            if (r.phase != TouchPhase.Began) r.phase = TouchPhase.Moved;
            Changed(position);
        });

        /// <summary>A touch ended within 0.2 s and 5 pixels of its start is a tap.</summary>
        public void EndTouch(int id) => InputSystem.Queue(this, () =>
        {
            var r = touches.Find(t => t.id == id && t.phase != TouchPhase.Ended);
            if (r is null) return;
            r.phase = TouchPhase.Ended;
            r.tap = Time.realtimeSinceStartup - r.startTime <= 0.2 && (r.position - r.start).magnitude <= 5f;
            Changed(r.position);
        });

        void Changed(Vector2 at)
        {
            MoveNow(at);
            press.stored = touches.Any(t => t.phase != TouchPhase.Ended) ? 1f : 0f;
        }

        /// <summary>Drops touches that ended last frame; the others start the frame Stationary.</summary>
        internal void BeginFrame()
        {
            touches.RemoveAll(t => t.phase == TouchPhase.Ended);
            foreach (var t in touches)
            {
                t.delta = Vector2.zero;
                t.phase = TouchPhase.Stationary;
            }
        }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        internal static int count;

        public static bool enabled => count > 0;

        public static void Enable()
        {
            InputSystem.Init();
            count++;
        }

        public static void Disable()
        {
            if (count > 0) count--;
        }
    }

    /// <summary>Snapshot of one touch for the current frame.</summary>
    public readonly struct Touch
    {
        static readonly List<Touch> active = new List<Touch>();

        /// <summary>Touches in progress plus those that ended this frame; needs EnhancedTouchSupport.Enable().</summary>
        public static IReadOnlyList<Touch> activeTouches
        {
            get
            {
                if (!EnhancedTouchSupport.enabled)
                    throw new InvalidOperationException("EnhancedTouch API is not enabled; call EnhancedTouchSupport.Enable()");
                return active;
            }
        }

        internal static void Rebuild()
        {
            active.Clear();
            foreach (var screen in InputSystem.devices.OfType<Touchscreen>())
                foreach (var r in screen.touches) active.Add(new Touch(r));
        }

        Touch(Touchscreen.Record r)
        {
            touchId = r.id;
            screenPosition = r.position;
            startScreenPosition = r.start;
            delta = r.delta;
            startTime = r.startTime;
            phase = r.phase;
            isTap = r.tap;
        }

        public int touchId { get; }
        public Vector2 screenPosition { get; }
        public Vector2 startScreenPosition { get; }
        public Vector2 delta { get; }
        public double startTime { get; }
        public TouchPhase phase { get; }
        public bool isTap { get; }
        public bool isInProgress => phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
    }
}
