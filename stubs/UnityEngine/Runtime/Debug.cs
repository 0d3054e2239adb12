// Stand-in for Unity's Debug (UnityEngine): the game's log goes to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4
    }

    public static class Debug
    {
        /// <summary>Whether the log is written to the console (the host prints it; tests may turn it off).</summary>
        public static bool writeToConsole = true;

        /// <summary>A development build: off, as in a release player, unless the host sets it (Start's --development).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        public static void Break()
        {
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (writeToConsole)
            {
                string prefix = type == LogType.Log ? "" : type + ": ";
                Console.WriteLine(prefix + text);
            }
            Application.RaiseLog(text, message is Exception ? ((Exception)message).StackTrace ?? "" : "", type);
        }
    }
}
