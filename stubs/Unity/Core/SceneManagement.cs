// Stand-in of Unity (core: SceneManagement): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;

        internal Scene(int handle, string name, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    /// <summary>
    /// Scenes are builders the host registers (stand-in only: Register). LoadScene runs at the end
    /// of the current Step (or of the next Step when called outside one).
    /// </summary>
    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<(int index, LoadSceneMode mode)> pending = new List<(int, LoadSceneMode)>();
        static int nextHandle = 1;
        static Scene active = NewScene("Untitled", -1);
        static Scene loading;

        internal static readonly Scene dontDestroyScene = new Scene(-1, "DontDestroyOnLoad", -1);

        /// <summary>Scene that newly created objects belong to: the one being built, else the active one.</summary>
        internal static Scene creationScene => loading.handle != 0 ? loading : active;

        static Scene NewScene(string name, int index) => new Scene(nextHandle++, name, index);

        /// <summary>Stand-in only: registers the code that builds a scene's objects.</summary>
        public static void Register(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = (name, build);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!scenes.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError("Cannot load scene: Invalid scene with build index: " + sceneBuildIndex);
                return;
            }
            pending.Add((sceneBuildIndex, mode));
        }

        /// <summary>
        /// Only a registered name is matched here, whereas Unity's LoadScene also accepts a scene's
        /// path.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            foreach (var pair in scenes)
            {
                if (pair.Value.name == sceneName)
                {
                    pending.Add((pair.Key, mode));
                    return;
                }
            }
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
        }

        public static Scene GetActiveScene() => active;

        internal static void ProcessPendingLoads()
        {
            if (pending.Count == 0) return;
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var (index, mode) in loads)
            {
                if (!scenes.TryGetValue(index, out var entry)) continue;
                if (mode == LoadSceneMode.Single) Lifecycle.DestroySceneObjects();
                var scene = NewScene(entry.name, index);
                if (mode == LoadSceneMode.Single) active = scene;
                loading = scene;
                try { entry.build?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { loading = default; }
            }
        }

        internal static void ResetAll()
        {
            scenes.Clear();
            pending.Clear();
            loading = default;
            active = NewScene("Untitled", -1);
        }
    }
}
