// Stand-in of Unity (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2,
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime)
        {
            this.normalizedTime = normalizedTime;
        }

        // 0 on entering the state, 1 at its end; keeps climbing past 1 while the state stays.
        public float normalizedTime { get; }
    }

    // Script attached to animator states. Each Animator runs its own clones of them.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Stand-in-only: the state machine an Animator plays, an asset shared by an Animator and its clones
    // (Instantiate copies the reference). Each state has a name, a length in seconds, a condition on the
    // animator's parameters and its behaviours (templates; every Animator clones them).
    public sealed class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public float length;
            public Func<Animator, bool> condition;
            public StateMachineBehaviour[] behaviours;
        }

        internal readonly List<State> states = new List<State>();

        public void AddState(string name, float length, Func<Animator, bool> condition, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State { name = name, length = length, condition = condition, behaviours = behaviours ?? new StateMachineBehaviour[0] });
        }
    }

    // Parameters by name or hash, and one layer of states. Each update enters the first state whose condition
    // holds if that is not the current one (OnStateExit on the old, OnStateEnter on the new at normalizedTime 0);
    // otherwise it advances the current state's normalizedTime by deltaTime / length and calls OnStateUpdate.
    // A state of length 0 reaches normalizedTime 1 on its first update; a null condition always holds.
    // Disabling resets parameters and state.
    public class Animator : Behaviour
    {
        // Stand-in-only: the states (see AddState). Shared with clones, like Unity's controller asset.
        public RuntimeAnimatorController runtimeAnimatorController;

        // UnscaledTime keeps animating while Time.timeScale is 0 (e.g. a pause menu).
        public AnimatorUpdateMode updateMode;

        [NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly HashSet<int> triggers = new HashSet<int>();

        [NonSerialized] RuntimeAnimatorController builtFor;
        [NonSerialized] StateMachineBehaviour[][] behaviours;
        [NonSerialized] int current = -1;
        [NonSerialized] float normalizedTime;

        // Stand-in-only: adds a state to this animator's controller (made on first use).
        public void AddState(string name, float length, Func<Animator, bool> condition, params StateMachineBehaviour[] behaviours)
        {
            if (runtimeAnimatorController == null) runtimeAnimatorController = new RuntimeAnimatorController { name = this.name + " controller" };
            runtimeAnimatorController.AddState(name, length, condition, behaviours);
        }

        // Stand-in-only: the name of the state playing, or null before the first update.
        public string currentStateName =>
            current >= 0 && runtimeAnimatorController != null && current < runtimeAnimatorController.states.Count
                ? runtimeAnimatorController.states[current].name : null;

        public static int StringToHash(string name)
        {
            // FNV-1a: stable across runs.
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { bools[id] = value; }

        // GetBool also reads triggers.
        public bool GetBool(string name)
        {
            int id = StringToHash(name);
            return triggers.Contains(id) || bools.TryGetValue(id, out bool v) && v;
        }

        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;

        // A trigger reads as true (GetBool) until a state change happens.
        public void SetTrigger(string name) { triggers.Add(StringToHash(name)); }

        // Per-frame message.
        void Update()
        {
            Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        protected virtual void OnDisable()
        {
            bools.Clear();
            floats.Clear();
            triggers.Clear();
            current = -1;
            normalizedTime = 0f;
        }

        // Evaluates the state machine by deltaTime seconds.
        public void Update(float deltaTime)
        {
            RuntimeAnimatorController ctrl = runtimeAnimatorController;
            if (ctrl == null || ctrl.states.Count == 0) return;
            if (!ReferenceEquals(builtFor, ctrl) || behaviours.Length != ctrl.states.Count) Build(ctrl);

            int target = -1;
            for (int i = 0; i < ctrl.states.Count; i++)
            {
                Func<Animator, bool> cond = ctrl.states[i].condition;
                bool holds;
                try { holds = cond == null || cond(this); }
                catch (Exception e) { Debug.LogException(e); holds = false; }
                if (holds) { target = i; break; }
            }

            if (target >= 0 && target != current)
            {
                if (current >= 0) Call(current, 2);
                current = target;
                normalizedTime = 0f;
                triggers.Clear();
                Call(current, 0);
            }
            else if (current >= 0)
            {
                float length = ctrl.states[current].length;
                normalizedTime = length > 0f ? normalizedTime + deltaTime / length : Math.Max(normalizedTime, 1f);
                Call(current, 1);
            }
        }

        // This animator's own clones of the state behaviours.
        void Build(RuntimeAnimatorController ctrl)
        {
            builtFor = ctrl;
            current = -1;
            normalizedTime = 0f;
            behaviours = new StateMachineBehaviour[ctrl.states.Count][];
            for (int i = 0; i < behaviours.Length; i++)
            {
                StateMachineBehaviour[] templates = ctrl.states[i].behaviours;
                behaviours[i] = new StateMachineBehaviour[templates.Length];
                for (int j = 0; j < templates.Length; j++)
                    behaviours[i][j] = templates[j] == null ? null : Instantiate(templates[j]);
            }
        }

        // kind: 0 enter, 1 update, 2 exit. Exceptions are logged, as Unity does.
        void Call(int state, int kind)
        {
            var info = new AnimatorStateInfo(normalizedTime);
            foreach (StateMachineBehaviour b in behaviours[state])
            {
                if (b == null) continue;
                try
                {
                    if (kind == 0) b.OnStateEnter(this, info, 0);
                    else if (kind == 1) b.OnStateUpdate(this, info, 0);
                    else b.OnStateExit(this, info, 0);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
