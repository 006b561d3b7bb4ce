// Stand-in of Unity (core: the frame loop the host drives): not the real engine; only what src/ uses.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only. The host (example program, tests) drives frames with Step/Run/RunUntil.
    /// One Step: advance Time; EarlyUpdate; Start for new behaviours; Update; coroutines; posted
    /// SynchronizationContext continuations; LateUpdate; pending destroys; pending scene loads.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Raised at the start of each frame, after Time advances (input commits here).</summary>
        public static event Action EarlyUpdate;

        /// <summary>Raised by Reset so other stand-in parts clear their statics.</summary>
        public static event Action OnReset;

        /// <summary>When true each Step lasts at least deltaTime real seconds.</summary>
        public static bool paced;

        static readonly LoopSynchronizationContext context = new LoopSynchronizationContext();
        static bool inStep;
        internal static int mainThreadId;

        internal static bool isInStep => inStep;

        public static void Step(float deltaTime = 1f / 60f)
        {
            if (inStep) throw new InvalidOperationException("EngineLoop.Step cannot be called from inside a frame.");
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Install();
            inStep = true;
            try
            {
                Time.Advance(deltaTime);
                Raise(EarlyUpdate);
                Lifecycle.RunStart();
                Lifecycle.RunMessage("Update");
                CoroutineRunner.Step();
                context.RunPending();
                Lifecycle.RunMessage("LateUpdate");
                Lifecycle.ProcessPendingDestroys();
                SceneManager.ProcessPendingLoads();
                Lifecycle.ProcessPendingDestroys(); // what scene builders destroyed (duplicate singletons)
                Lifecycle.Purge();
            }
            finally
            {
                inStep = false;
            }
            if (paced)
            {
                int rest = (int)(deltaTime * 1000.0 - clock.Elapsed.TotalMilliseconds);
                if (rest > 0) Thread.Sleep(rest);
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps until done() is true (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }

        /// <summary>
        /// Destroys every object now, clears scenes, pending loads and destroys, coroutines, queued
        /// continuations, Resources registrations and Application records, resets Time, raises
        /// OnReset, and installs the loop's SynchronizationContext on the calling thread.
        /// </summary>
        public static void Reset()
        {
            if (inStep) throw new InvalidOperationException("EngineLoop.Reset cannot be called from inside a frame.");
            Install();
            Lifecycle.DestroyAll();
            CoroutineRunner.Clear();
            context.Clear();
            SceneManager.ResetAll();
            Resources.Clear();
            Time.Reset();
            Application.ResetRecords();
            Raise(OnReset);
        }

        static void Install()
        {
            if (!ReferenceEquals(SynchronizationContext.Current, context))
                SynchronizationContext.SetSynchronizationContext(context);
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        static void Raise(Action handlers)
        {
            if (handlers is null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Queues posted continuations (from any thread) and runs them inside Step.</summary>
        sealed class LoopSynchronizationContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before this call; later posts wait for the next frame.</summary>
            internal void RunPending()
            {
                int count = queue.Count;
                for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            internal void Clear()
            {
                while (queue.TryDequeue(out _)) { }
            }
        }
    }
}
