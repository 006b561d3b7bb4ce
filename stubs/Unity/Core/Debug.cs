// Stand-in of Unity (core: Debug, LogType): not the real engine; only what src/ uses.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>Prints to stderr with a short prefix and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        /// <summary>Condition is "Type: message", stack trace the exception's own.</summary>
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception is null) return;
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stack = exception.StackTrace ?? "";
            // Printed with only the innermost frame, to keep the console readable.
            string firstFrame = stack.Split('\n')[0].TrimEnd();
            Console.Error.WriteLine("[Exception] " + condition + (firstFrame.Length > 0 ? "\n" + firstFrame : ""));
            Application.RaiseLog(condition, stack, LogType.Exception);
        }

        /// <summary>Nothing is drawn in the stand-in.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine("[" + type + "] " + text);
            Application.RaiseLog(text, new System.Diagnostics.StackTrace(2, false).ToString(), type);
        }
    }
}
