/*
 * Appends timestamped lines to one log file in the user's temp folder, under a lock so concurrent
 * writers in this process do not interleave.
 */
namespace InstInterface
{
    using System;
    using System.IO;

    public static class Logger
    {
        private static readonly object Sync = new object();

        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "CyneRexInstaller.log");

        public static void Write(string message)
        {
            Append(message);
        }

        public static void Write(string message, Exception exception)
        {
            // A null exception writes only the message; otherwise the exception text follows on a
            // new line.
            Append(message + (exception == null ? string.Empty : Environment.NewLine + exception));
        }

        public static void WriteE(string message)
        {
            Append("ERROR " + message);
        }

        private static void Append(string text)
        {
            lock (Sync)
            {
                // Each call opens, appends to and closes the file, prefixed with local time to the
                // millisecond.
                File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
            }
        }
    }
}
