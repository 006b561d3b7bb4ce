// Stand-in of Unity (core: coroutines and yield instructions): not the real engine; only what src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Waits in scaled game time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits in unscaled time (Time.realtimeSinceStartup).</summary>
    public class WaitForSecondsRealtime
    {
        /// <summary>
        /// In this stub it is a plain class, unlike Unity, where it derives from
        /// CustomYieldInstruction and has keepWaiting; the runner here reads waitTime once, when
        /// the routine yields it, and adds it to the real-time clock.
        /// </summary>
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    /// <summary>A running coroutine; yield it to wait until it finishes.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int yieldFrame;
        internal bool timed, realtime;
        internal double resumeAt;
        internal Coroutine waitingOn;
        internal List<Coroutine> waiters;

        internal Coroutine() { }
    }

    /// <summary>Resumes coroutines once per frame, after Update.</summary>
    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            running.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        static void Advance(Coroutine co)
        {
            if (co.done) return;
            object yielded;
            try
            {
                if (!co.routine.MoveNext())
                {
                    Finish(co);
                    return;
                }
                yielded = co.routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e, co.owner);
                Finish(co);
                return;
            }
            if (co.done) return; // stopped from inside

            co.yieldFrame = Time.frameCount;
            co.timed = false;
            co.waitingOn = null;
            switch (yielded)
            {
                case WaitForSeconds w:
                    co.timed = true; co.realtime = false;
                    co.resumeAt = Time.timeValue + w.seconds;
                    break;
                case WaitForSecondsRealtime r:
                    co.timed = true; co.realtime = true;
                    co.resumeAt = Time.realtimeValue + r.waitTime;
                    break;
                case Coroutine other:
                    WaitFor(co, other);
                    break;
                case IEnumerator nested:
                    var child = new Coroutine { owner = co.owner, routine = nested };
                    running.Add(child);
                    Advance(child);
                    WaitFor(co, child);
                    break;
            }
        }

        static void WaitFor(Coroutine co, Coroutine other)
        {
            if (other.done) return; // already finished: continue next frame
            co.waitingOn = other;
            (other.waiters ??= new List<Coroutine>()).Add(co);
        }

        /// <summary>Finished normally: the coroutines waiting on it continue at once.</summary>
        static void Finish(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
            var waiters = co.waiters;
            co.waiters = null;
            if (waiters is null) return;
            foreach (var w in waiters)
            {
                if (w.done || w.waitingOn != co) continue;
                w.waitingOn = null;
                Advance(w);
            }
        }

        internal static void Step()
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || co.waitingOn is not null || co.yieldFrame == Time.frameCount) continue;
                if (co.timed && (co.realtime ? Time.realtimeValue : Time.timeValue) + 1e-6 < co.resumeAt) continue;
                Advance(co);
            }
        }

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running.ToArray())
                if (ReferenceEquals(co.owner, owner) && ReferenceEquals(co.routine, routine)) Stop(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.ToArray())
                if (ReferenceEquals(co.owner, owner)) Stop(co);
        }

        internal static void Clear()
        {
            foreach (var co in running) co.done = true;
            running.Clear();
        }
    }
}
