// Stand-in of Unity (core: GameObject): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        /// <summary>components[0] is always the Transform (or RectTransform).</summary>
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isPrefabRoot;   // stand-in: prefab asset root (see CreatePrefab)
        internal bool destroying;     // set while its destruction runs
        internal Scene ownScene;      // meaningful on roots; children belong to their root's scene

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            ownScene = SceneManager.creationScene;
            Lifecycle.objects.Add(this);
            var t = (Transform)Lifecycle.CreateInstance(typeof(Transform));
            Attach(t);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>
        /// Stand-in only: makes a prefab asset root. No lifecycle ever runs on it or anything under
        /// it, it belongs to no scene, scene loads never destroy it, searches never return it.
        /// Instantiate(prefab) gives live clones.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.isPrefabRoot = true;
            go.ownScene = default;
            return go;
        }

        public Transform transform => components.Count > 0 ? (Transform)components[0] : null;

        /// <summary>
        /// Any int is stored here, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws for a tag that is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene => transform.root.gameObjectRef.ownScene;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag || destroying || destroyed) return false;
                var p = transform.parentRef;
                return p is null ? !isPrefabRoot : p.gameObjectRef.activeInHierarchy;
            }
        }

        /// <summary>Active by the activeSelf chain, ignoring prefab status (used by searches).</summary>
        internal bool activeChain
        {
            get
            {
                if (!activeSelfFlag || destroying || destroyed) return false;
                var p = transform.parentRef;
                return p is null || p.gameObjectRef.activeChain;
            }
        }

        internal bool isPrefab => transform.root.gameObjectRef.isPrefabRoot;

        public void SetActive(bool value)
        {
            // Calling this on a destroyed object does nothing in this stub, unlike Unity, which
            // throws MissingReferenceException.
            if (activeSelfFlag == value || destroyed) return;
            activeSelfFlag = value;
            Lifecycle.Refresh(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType is null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                var t = ReplaceTransform(componentType);
                Lifecycle.RefreshComponent(t);
                return t;
            }
            // [RequireComponent] types are added first, as in Unity.
            foreach (var required in Lifecycle.RequiredComponents(componentType))
                if (GetComponent(required) is null) AddComponent(required);

            // No [DisallowMultipleComponent] check is made, so a second such component is added,
            // unlike Unity, which refuses it and logs an error.
            var c = (Component)Lifecycle.CreateInstance(componentType);
            Attach(c);
            Lifecycle.RefreshComponent(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
            Lifecycle.components.Add(c);
        }

        /// <summary>Swaps the Transform for another Transform type (RectTransform), keeping the hierarchy.</summary>
        internal Transform ReplaceTransform(Type type)
        {
            var old = transform;
            if (old.GetType() == type) return old;
            var nt = (Transform)Lifecycle.CreateInstance(type);
            nt.gameObjectRef = this;
            nt.localPositionValue = old.localPositionValue;
            nt.localRotationValue = old.localRotationValue;
            nt.localScaleValue = old.localScaleValue;
            nt.parentRef = old.parentRef;
            nt.children = old.children;
            foreach (var child in nt.children) child.parentRef = nt;
            if (nt.parentRef is not null)
            {
                var siblings = nt.parentRef.children;
                siblings[siblings.IndexOf(old)] = nt;
            }
            components[0] = nt;
            Lifecycle.components.Add(nt);
            old.children = new List<Transform>();
            old.parentRef = null;
            old.destroyed = true;
            return nt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var go in Walk(this, includeInactive))
            {
                var found = go.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var go in Walk(this, includeInactive)) list.AddRange(go.components.OfType<T>());
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parentRef)
            {
                if (!t.gameObjectRef.activeChain) continue;
                var found = t.gameObjectRef.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        /// <summary>Depth-first, pre-order; inactive objects (and their children) skipped unless asked.</summary>
        static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeChain) yield break;
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in Walk(child.gameObjectRef, includeInactive))
                    yield return g;
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Lifecycle.SendMessage(this, methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options)
            => Lifecycle.SendMessage(this, methodName, null, options);
    }
}
