/*
 * Writes each log line by appending it to one file. The lock is static and shared by all
 * instances, so concurrent calls within this process don't interleave.
 */
using System;
using System.IO;
using GARVAREN.Core.Interfaces;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// Appends the app's log lines to GARVAREN.log in the user's local application data.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object FileLock = new object();

        private static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.OrganizationName, "Logs", "GARVAREN.log");

        public void Info(string message, Exception exception = null)
        {
            // The line holds the local time to milliseconds, INFO and the message. When an
            // exception is given, its ToString text follows after a space.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} INFO {message}{(exception == null ? string.Empty : " " + exception)}{Environment.NewLine}";
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, line);
            }
        }
    }
}
