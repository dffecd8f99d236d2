/*
 * Writes messages to the Unity console, prefixed with the sender's type name and the local time
 * with fractional seconds. The level selects Debug.Log, LogWarning or LogError. For Level.Exeption
 * the formatted text is not used; the message itself is passed to Debug.LogException as an
 * Exception.
 */
using UnityEngine;
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class UnityLogger
    {
        public enum Level
        {
            Info,
            Warning,
            Error,
            Exeption,
        }

        public static void Log(object sender, object message, Level level = Level.Info)
        {
            // sender is dereferenced for its type name, so it must not be null.
            var log = string.Format("[{0}][{1:T} {1:ffff}] {2}", sender.GetType().Name, DateTime.Now, message);
            switch (level)
            {
                case Level.Info:
                    Debug.Log(log);
                    break;
                case Level.Warning:
                    Debug.LogWarning(log);
                    break;
                case Level.Error:
                    Debug.LogError(log);
                    break;
                case Level.Exeption:
                    Debug.LogException(message as Exception);
                    break;
            }
        }
    }
}
