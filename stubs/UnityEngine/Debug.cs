// Stand-in for Unity's Debug: log lines go to standard output as they happen.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string kind, object message) => Console.WriteLine($"[{kind}] {message ?? "Null"}");
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        internal static void LogException(Exception e) => Write("Exception", e);
    }
}
