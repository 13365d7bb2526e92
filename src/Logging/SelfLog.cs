/*
 * Writes diagnostic lines for the logging code itself to one file per day in a Log folder under
 * the process's current directory. Each line starts with the date and time, and the overload that
 * takes an exception appends the exception's text. Any failure while writing is swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 日志框架自身的诊断日志 —— 写入到 Log/{yyyy-MM-dd}.log
    /// </summary>
    /// <remarks>
    /// Key 日志框架内部错误（如写入失败、输出异常）统一使用 SelfLog 输出，
    /// 与 Key 日志本身分开，避免循环依赖。
    /// </remarks>
    public static class SelfLog
    {
        private static readonly object _syncRoot = new object();

        public static void Write(string message)
        {
            try
            {
                // The path is built from Environment.CurrentDirectory, which can differ from the
                // base directory that FileLogOutput uses by default.
                var filePath = Path.Combine(
                    Environment.CurrentDirectory,
                    "Log",
                    $"{DateTime.Now:yyyy-MM-dd}.log");

                var fileInfo = new FileInfo(filePath);
                if (!fileInfo.Directory!.Exists)
                    fileInfo.Directory.Create();

                // The lock only orders appends made from this process, so concurrent callers do
                // not write to the file at the same moment.
                lock (_syncRoot)
                {
                    File.AppendAllText(
                        filePath,
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}",
                        new UTF8Encoding(false));
                }
            }
            catch
            {
                // 日志写入失败不抛出异常，避免影响业务流程
            }
        }

        /// <summary>
        /// 写入自身日志，包含异常堆栈
        /// </summary>
        public static void Write(string message, Exception ex)
        {
            // The exception's text is its ToString result, which includes its type, message and
            // stack trace.
            Write($"{message} | Exception: {ex}");
        }
    }
}
