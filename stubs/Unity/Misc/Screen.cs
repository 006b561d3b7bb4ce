// Stand-in of Unity (Screen, Resolution, FullScreenMode, SleepTimeout, Cursor, GUIUtility): not the real engine; only what src/ uses.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // The screen kept in memory: 1920x1080 full-screen window by default; EngineLoop.Reset restores that.
    public static class Screen
    {
        static Screen()
        {
            Restore();
            EngineLoop.OnReset += Restore;
        }

        static void Restore()
        {
            width = 1920;
            height = 1080;
            fullScreenMode = FullScreenMode.FullScreenWindow;
            sleepTimeout = SleepTimeout.SystemSetting;
            resolutions = new[]
            {
                new Resolution { width = 1280, height = 720 },
                new Resolution { width = 1280, height = 800 },
                new Resolution { width = 1600, height = 900 },
                new Resolution { width = 1920, height = 1080 },
                new Resolution { width = 2560, height = 1440 },
            };
        }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }
        public static int sleepTimeout { get; set; }

        // The supported resolutions. Stand-in-only: settable by the host.
        public static Resolution[] resolutions { get; set; }

        // Takes effect at once in the stand-in.
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        // Stand-in-only: resizes the screen (e.g. a window resize or a device rotation) without changing the mode.
        public static void SetSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Cursor
    {
        static Cursor()
        {
            EngineLoop.OnReset += () => visible = true;
        }

        public static bool visible { get; set; } = true;
    }

    public static class GUIUtility
    {
        static GUIUtility()
        {
            EngineLoop.OnReset += () => systemCopyBuffer = "";
        }

        // The clipboard, kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
