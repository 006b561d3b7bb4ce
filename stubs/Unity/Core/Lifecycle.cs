// Stand-in of Unity (core: lifecycle messages and destruction): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Registry of live objects, message dispatch by name (most-derived type first, any
    /// visibility), activation (Awake / OnEnable / OnDisable), the frame phases and destruction.
    /// </summary>
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---- creation ----

        internal static object CreateInstance(Type type)
        {
            try { return Activator.CreateInstance(type, nonPublic: true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        /// <summary>Types named by [RequireComponent] attributes (read from their Type-valued public members).</summary>
        internal static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (var attr in type.GetCustomAttributes(true))
            {
                var at = attr.GetType();
                if (at.Name != "RequireComponent" && at.Name != "RequireComponentAttribute") continue;
                foreach (var f in at.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType == typeof(Type) && f.GetValue(attr) is Type t && !t.IsAbstract) yield return t;
                foreach (var p in at.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.PropertyType == typeof(Type) && p.GetIndexParameters().Length == 0 && p.GetValue(attr) is Type t && !t.IsAbstract) yield return t;
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, bool), MethodInfo> messageCache = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>
        /// First method with that name walking from the most derived type to its bases; zero
        /// parameters, or (allowOneParameter) at most one.
        /// </summary>
        internal static MethodInfo FindMessage(Type type, string name, bool allowOneParameter)
        {
            var key = (type, name, allowOneParameter);
            if (messageCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t is not null && found is null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (allowOneParameter && n == 1))
                    {
                        if (found is null || n == 0) found = m;
                    }
                }
            }
            messageCache[key] = found;
            return found;
        }

        internal static void Invoke(MethodInfo m, Object target, object[] args)
        {
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        /// <summary>Calls a parameterless message if the object's type has one.</summary>
        internal static void Send(Object target, string message)
        {
            var m = FindMessage(target.GetType(), message, false);
            if (m is not null) Invoke(m, target, null);
        }

        internal static void SendMessage(GameObject go, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed || c is not MonoBehaviour) continue;
                var m = FindMessage(c.GetType(), methodName, true);
                if (m is null) continue;
                received = true;
                object[] args = null;
                var ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    var pt = ps[0].ParameterType;
                    args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                Invoke(m, c, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!", go);
        }

        // ---- activation ----

        static bool IsEnabled(Component c) => c is not Behaviour b || b.enabledFlag;

        /// <summary>Brings every component of the hierarchy in line with its active state.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var c in go.components.ToArray()) RefreshComponent(c);
            var t = go.transform;
            if (t is null) return;
            foreach (var child in t.children.ToArray()) Refresh(child.gameObjectRef);
        }

        /// <summary>Awake on first activation, then OnEnable / OnDisable as active and enabled change.</summary>
        internal static void RefreshComponent(Component c)
        {
            if (c.destroyed || c.gameObjectRef is null) return;
            var go = c.gameObjectRef;
            if (go.activeInHierarchy)
            {
                if (!c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                    if (c.destroyed) return;
                }
                bool want = go.activeInHierarchy && IsEnabled(c);
                if (want && !c.on)
                {
                    c.on = true;
                    Send(c, "OnEnable");
                }
                else if (!want && c.on)
                {
                    c.on = false;
                    Send(c, "OnDisable");
                }
            }
            else if (c.on)
            {
                // Deactivating the GameObject stops its coroutines (disabling the component does not).
                c.on = false;
                if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
                Send(c, "OnDisable");
            }
        }

        // ---- frame phases ----

        internal static void RunStart()
        {
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !c.on || c.started) continue;
                c.started = true;
                Send(c, "Start");
            }
        }

        /// <summary>Update or LateUpdate on every started, active and enabled component.</summary>
        internal static void RunMessage(string message)
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed && c.on && c.started) Send(c, message);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            pendingDestroy.Add((obj, Time.timeValue + Math.Max(0f, delay)));
        }

        /// <summary>End of frame: destroys what is due (including what OnDestroy adds).</summary>
        internal static void ProcessPendingDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroy.Where(p => p.due <= Time.timeValue + 1e-9).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.due <= Time.timeValue + 1e-9);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the GameObject instead.", t);
                    break;
                // No check is made for components that name this one in [RequireComponent], unlike
                // Unity, which refuses to destroy a component that another depends on and logs an
                // error.
                case Component c:
                    if (c.on)
                    {
                        c.on = false;
                        Send(c, "OnDisable");
                    }
                    if (c.awoken) Send(c, "OnDestroy");
                    if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
                    c.gameObjectRef?.components.Remove(c);
                    c.destroyed = true;
                    break;
                case ScriptableObject so:
                    if (so.enabledState)
                    {
                        so.enabledState = false;
                        Send(so, "OnDisable");
                    }
                    Send(so, "OnDestroy");
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObjectRef, into);
        }

        /// <summary>OnDisable for the whole hierarchy, then OnDestroy, then the objects are gone.</summary>
        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) g.destroying = true;
            Refresh(go);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c.awoken && !c.destroyed) Send(c, "OnDestroy");

            var t = go.transform;
            if (t.parentRef is not null)
            {
                t.parentRef.children.Remove(t);
                t.parentRef = null;
            }
            foreach (var g in all)
            {
                foreach (var c in g.components)
                {
                    if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
        }

        /// <summary>Drops destroyed entries from the registries.</summary>
        internal static void Purge()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        /// <summary>Destroys every GameObject now (prefabs too) and clears the registries.</summary>
        internal static void DestroyAll()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentRef is null) DestroyNow(go);
            pendingDestroy.Clear();
            objects.Clear();
            components.Clear();
        }

        /// <summary>Single scene load: destroys scene roots that are neither kept nor prefabs.</summary>
        internal static void DestroySceneObjects()
        {
            var keep = SceneManagement.SceneManager.dontDestroyScene;
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentRef is null && !go.isPrefabRoot && go.ownScene != keep)
                    DestroyNow(go);
        }
    }
}
