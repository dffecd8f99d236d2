// Stand-in for the Unity engine: Debug (logging to standard output and to Application's log callback) and LogType.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    /// <summary>
    /// Each message goes to standard output as "[Log] text", "[Warning] text", "[Error] text" or
    /// "[Exception] Type: message" (unless FrameLoop.LogToConsole is false) and to the callback
    /// registered with Application.RegisterLogCallback, with a stack trace.
    /// </summary>
    public static class Debug
    {
        [ThreadStatic]
        private static bool s_InCallback;

        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                Write(LogType.Exception, "Null", null);
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (FrameLoop.LogToConsole)
            {
                Console.Out.WriteLine("[" + type + "] " + text + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
            }
            Application.LogCallback callback = Application.s_LogCallback;
            if (callback == null || s_InCallback)
            {
                return;
            }
            s_InCallback = true;
            try
            {
                callback(text, stackTrace ?? StackTraceUtility.ExtractStackTrace(), type);
            }
            catch (Exception)
            {
                // A failing log handler must not break the caller, as in Unity.
            }
            finally
            {
                s_InCallback = false;
            }
        }
    }
}
