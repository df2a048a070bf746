/* Part of the Unity engine stand-in: Debug.Log* print to standard output (Log) or standard error
 * (warnings, errors) and also go to EngineLoop.LogSink when set. */
using System;

namespace UnityEngine {
    public static class Debug {
        static void Write(LogType type, object message) {
            string text = type == LogType.Log ? $"{message}" : $"{type}: {message}";
            if (type == LogType.Log) Console.Out.WriteLine(text); else Console.Error.WriteLine(text);
            EngineLoop.LogSink?.Invoke(text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
