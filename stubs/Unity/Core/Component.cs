// Stand-in of Unity (core: Component, Behaviour, MonoBehaviour): not the real engine; only what src/ uses.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awoken;   // Awake has run
        internal bool on;       // OnEnable has run without a matching OnDisable
        internal bool started;  // Start has run

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;

        public string tag
        {
            get => gameObjectRef.tag;
            set => gameObjectRef.tag = value;
        }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObjectRef.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options)
            => gameObjectRef.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        /// <summary>Changing it calls OnEnable / OnDisable when the GameObject is active in the hierarchy.</summary>
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Lifecycle.RefreshComponent(this);
            }
        }

        // As in Unity, true only once OnEnable has run (a component still waiting for it in an activation reads false).
        public bool isActiveAndEnabled => on && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now; it then resumes after Update each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null)
            {
                Debug.LogError("StartCoroutine: routine is null.", this);
                return null;
            }
            if (destroyed || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.owner == (object)this) CoroutineRunner.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine) => CoroutineRunner.Stop(this, routine);

        public void StopAllCoroutines() => CoroutineRunner.StopAll(this);
    }
}
