using System;
using System.IO;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// Appends time-stamped lines to logs.txt beside the program.
    /// </summary>
    public static class LogsUtil
    {
        private static readonly object FileLock = new object();

        public static void Error(string message)
        {
            lock (FileLock)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "logs.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {message}{Environment.NewLine}");
            }
        }
    }
}
