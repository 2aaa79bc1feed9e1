using System;
using System.IO;

namespace SetupHelper.Service
{
    /// <summary>
    /// Appends time-stamped lines to one log file in the temp folder; downloads log from other
    /// threads, so every write takes the same lock.
    /// </summary>
    public static class Logger
    {
        private static readonly object LogLock = new object();

        private static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "SetupHelper.log");

        public static void Log<T>(object message)
        {
            Log(typeof(T).FullName, message);
        }

        public static void Log(string message, Exception exception)
        {
            Log(typeof(Logger).FullName, message + Environment.NewLine + exception);
        }

        public static void Log(string source, object message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{source}] {message}{Environment.NewLine}";
            lock (LogLock)
            {
                File.AppendAllText(LogFilePath, line);
            }
        }
    }
}
