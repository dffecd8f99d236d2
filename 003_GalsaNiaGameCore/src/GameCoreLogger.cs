namespace GalsaNia.Game.Core
{
    /// <summary>
    /// Hands the core's log messages to the host; without a callback they are dropped.
    /// </summary>
    public static class GameCoreLogger
    {
        public enum CoreLogLevel
        {
            Warning,
            Error
        }

        public delegate void CoreLogCallback(CoreLogLevel level, string message);

        public static CoreLogCallback Callback { get; set; }

        public static void Log(CoreLogLevel level, string message)
        {
            CoreLogCallback callback = Callback;
            if (callback != null)
            {
                callback(level, message);
            }
        }
    }
}
