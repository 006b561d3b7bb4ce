// Stand-in of Unity (core: Object): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. Unity's null rule: a destroyed object compares equal to null
    /// and converts to false.
    /// </summary>
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        /// <summary>A component shares its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && c.gameObjectRef is not null ? c.gameObjectRef.name : objectName;
            set
            {
                if (this is Component c && c.gameObjectRef is not null) c.gameObjectRef.name = value;
                else objectName = value ?? "";
            }
        }

        public int GetInstanceID() => instanceId;

        static bool IsDead(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsDead(a) ? IsDead(b) : !IsDead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsDead(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- destruction ----

        /// <summary>Destroys the object at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f) => Lifecycle.ScheduleDestroy(obj, t);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Lifecycle.DestroyNow(obj);

        /// <summary>Marks the root of the object's hierarchy as kept across Single scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObjectRef;
            if (go is null || go.destroyed) return;
            GameObject root = go.transform.root.gameObjectRef;
            if (root.isPrefabRoot) return;
            root.ownScene = SceneManagement.SceneManager.dontDestroyScene;
        }

        // ---- cloning ----

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Cloner.Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Clone(original, null, true, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        // ---- search (live scene objects that are active in the hierarchy; never prefabs) ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var c in Lifecycle.components)
                if (!c.destroyed && c is T t && c.gameObjectRef.activeInHierarchy) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var c in Lifecycle.components)
                if (!c.destroyed && c is T t && c.gameObjectRef.activeInHierarchy) found.Add(t);
            return found.ToArray();
        }
    }
}
