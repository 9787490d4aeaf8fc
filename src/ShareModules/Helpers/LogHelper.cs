/*
 * Appends timestamped INFO or ERROR lines to a per-day file named yyyyMMdd.log in the Log folder
 * under the program data directory. Writes across threads are serialized with one lock. Any
 * failure is swallowed, so logging never throws into callers.
 */
using System;
using System.IO;
using Vellevia.SharePrint.ShareModules.Memory;

namespace Vellevia.SharePrint.ShareModules.Helpers
{
    /// <summary>
    /// 日志：按天写入 ProgramDataPath\Log 下的文件
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        public static void Info(string msg)
        {
            Write("INFO", msg);
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        private static void Write(string level, string msg)
        {
            try
            {
                string dir = Path.Combine(ShareMemery.ProgramDataPath, "Log");
                Directory.CreateDirectory(dir);
                // The lock keeps concurrent appends within this process from colliding on the
                // shared day file.
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {msg}{Environment.NewLine}");
                }
            }
            catch
            {
                // 日志失败不影响业务
            }
        }
    }
}
