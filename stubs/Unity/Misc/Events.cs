// Stand-in of Unity (UnityEngine.Events): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners only; they are [NonSerialized], so Instantiate gives a clone a fresh, empty event.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { (listeners ??= new List<UnityAction>()).Add(call); }
        public void RemoveListener(UnityAction call) { listeners?.Remove(call); }
        public void RemoveAllListeners() { listeners?.Clear(); }

        // Calls a snapshot of the listeners in order; exceptions pass to the caller.
        public void Invoke()
        {
            if (listeners == null) return;
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { (listeners ??= new List<UnityAction<T0>>()).Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners?.Remove(call); }
        public void RemoveAllListeners() { listeners?.Clear(); }

        public void Invoke(T0 arg0)
        {
            if (listeners == null) return;
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}
