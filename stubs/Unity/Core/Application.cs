// Stand-in of Unity (core: Application): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised on the main thread for every Debug.Log* call.</summary>
        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform { get; set; }
        public static bool isConsolePlatform { get; set; }
        public static string productName { get; set; } = "Galnefen";

        static string dataPath;

        /// <summary>A real folder, created on demand; defaults to one under the temp folder. Settable.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = dataPath ?? Path.Combine(Path.GetTempPath(), "galnefen-persistent");
                Directory.CreateDirectory(path);
                return path;
            }
            set => dataPath = value;
        }

        /// <summary>Stand-in only: every URL passed to OpenURL, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        /// <summary>Stand-in only: set by Quit.</summary>
        public static bool quitRequested { get; set; }

        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Console.Error.WriteLine("[Application] OpenURL " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
            Console.Error.WriteLine("[Application] Quit");
        }

        [ThreadStatic] static bool raising;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers is null || raising) return;
            if (EngineLoop.mainThreadId != 0 && Environment.CurrentManagedThreadId != EngineLoop.mainThreadId) return;
            raising = true;
            try
            {
                foreach (LogCallback h in handlers.GetInvocationList())
                {
                    try { h(condition, stackTrace, type); }
                    catch (Exception e) { Console.Error.WriteLine("[Exception] in logMessageReceived: " + e); }
                }
            }
            finally { raising = false; }
        }

        internal static void ResetRecords()
        {
            openedURLs.Clear();
            quitRequested = false;
        }
    }
}
