/*
 * Writes timestamped lines to one file, and only after Initialize has turned logging on, so calls
 * made before it write nothing. Both methods append a single entry per call and swallow any error
 * from the write.
 */
using System;
using System.IO;

namespace QuareTia.Core
{
    public static class Logger
    {
        private static bool _isEnabled = false;
        private static string _logPath = string.Empty;

        public static void Initialize(bool enabled, string logPath)
        {
            _isEnabled = enabled;
            _logPath = logPath;
        }

        public static void LogException(Exception ex)
        {
            if (!_isEnabled)
                return;

            try
            {
                // A FormatException with message "bad" produces a line like "[2024-01-02 03:04:05]
                // FormatException: bad", then the stack trace and a blank line.
                var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}\n\n";
                File.AppendAllText(_logPath, logEntry);
            }
            catch
            {
                // Silently fail if logging itself fails
            }
        }

        public static void LogMessage(string message)
        {
            if (!_isEnabled)
                return;

            try
            {
                var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\n";
                File.AppendAllText(_logPath, logEntry);
            }
            catch
            {
                // Silently fail if logging itself fails
            }
        }
    }
}
