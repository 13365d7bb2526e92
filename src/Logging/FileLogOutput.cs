/*
 * An ILogOutput that appends each record's ToString line to a file chosen by the record's
 * timestamp and key under a root folder. The root defaults to a Logs folder under the
 * application's base directory. Every write opens, appends to and closes the file, so Flush and
 * Dispose have nothing to do. Write failures are sent to SelfLog rather than thrown.
 */
using System;
using System.IO;
using System.Text;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 文件日志输出 —— 按 {Root}/{yyyy}/{MM}/{dd}/{Key}.log 存储。
    /// 一个文件一个 Key，通过文件夹按日期分开。
    /// </summary>
    public class FileLogOutput : ILogOutput
    {
        private readonly string _rootPath;

        public FileLogOutput(string rootPath = null)
        {
            _rootPath = rootPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        }

        public void Write(LogRecord record)
        {
            try
            {
                // The day folder is created on first use, so a new day or a new key needs no
                // setup.
                var filePath = GetFilePath(record.Timestamp, record.Key);
                var dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                var line = record.ToString() + Environment.NewLine;
                // The text is written as UTF-8 without a byte-order mark.
                File.AppendAllText(filePath, line, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so one failed record leaves KeyLogger free to
                // write the rest of its batch.
                SelfLog.Write($"[FileLogOutput] 写入文件失败 Key={record.Key}", ex);
            }
        }

        public void Flush()
        {
            // 文件输出每次直接写入，无需额外 flush
        }

        public void Dispose()
        {
            // 无需释放资源
        }

        /// <summary>
        /// The path has year, two-digit month and two-digit day folders, then the key as the file
        /// name. Example: key "Motor" on day 5 of month 3 of year Y goes to
        /// {root}/Y/03/05/Motor.log.
        /// </summary>
        private string GetFilePath(DateTime timestamp, string key)
        {
            return Path.Combine(
                _rootPath,
                timestamp.ToString("yyyy"),
                timestamp.ToString("MM"),
                timestamp.ToString("dd"),
                $"{key}.log");
        }
    }
}
