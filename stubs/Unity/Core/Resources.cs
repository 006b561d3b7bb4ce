// Stand-in of Unity (core: Resources, ScriptableObject): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Assets the host registered under a path (stand-in only: Register). Cleared by EngineLoop.Reset.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
            => assets.TryGetValue(path, out var asset) && asset is T t && t ? t : null;

        /// <summary>Stand-in only: makes Load(path) return the asset.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        internal static void Clear() => assets.Clear();
    }

    public class ScriptableObject : Object
    {
        internal bool enabledState;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Lifecycle.CreateInstance(type);
            so.Enable();
            return so;
        }

        /// <summary>Awake then OnEnable, as when Unity creates the instance.</summary>
        internal void Enable()
        {
            Lifecycle.Send(this, "Awake");
            enabledState = true;
            Lifecycle.Send(this, "OnEnable");
        }
    }
}
