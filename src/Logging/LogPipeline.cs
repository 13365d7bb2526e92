using System;
using System.Collections.Generic;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// Key 日志构建管道 —— 链式 API 构建 KeyLogger 实例
    /// </summary>
    /// <remarks>
    /// 参考 Serilog 的 Configuration 模式，提供流畅的链式 API：
    /// <code>
    /// var keyLogger = new LogPipeline()
    ///     .WriteTo.File()                      // 写入文件
    ///     .WriteTo.Debug()                     // 写入调试窗口
    ///     .SetMinimumLevel(Info)               // 最低级别
    ///     .SetFlushInterval(1000)              // 每 1 秒刷新
    ///     .SetFlushCount(200)                  // 每 200 条刷新
    ///     .Build();                            // 构建 KeyLogger
    /// </code>
    /// </remarks>
    public class LogPipeline
    {
        /// <summary>
        /// 输出选择器 —— 通过 <c>.WriteTo.File()</c> / <c>.WriteTo.Debug()</c> / <c>.WriteTo.Collection()</c> 指定输出目标
        /// </summary>
        public LogOutputBuilder WriteTo { get; }

        /// <summary>
        /// Outputs in registration order; the composite passes records to them in this order.
        /// </summary>
        private readonly List<ILogOutput> _outputs = new List<ILogOutput>();
        /// <summary>
        /// Default settings: all levels, flush every 500 ms or every 100 records.
        /// </summary>
        private LogLevel _minLevel = LogLevel.Debug;
        private int _flushIntervalMs = 500;
        private int _flushCount = 100;

        public LogPipeline()
        {
            WriteTo = new LogOutputBuilder(this, output => _outputs.Add(output));
        }

        /// <summary>设置最低日志级别</summary>
        public LogPipeline SetMinimumLevel(LogLevel level)
        {
            _minLevel = level;
            return this;
        }

        /// <summary>设置自动刷新间隔（毫秒）</summary>
        public LogPipeline SetFlushInterval(int milliseconds)
        {
            // Clamped to at least 100 ms; for example, 20 becomes 100.
            _flushIntervalMs = Math.Max(100, milliseconds);
            return this;
        }

        /// <summary>设置刷新条数阈值</summary>
        public LogPipeline SetFlushCount(int count)
        {
            // Clamped to at least 1; 0 or a negative value flushes on every new record.
            _flushCount = Math.Max(1, count);
            return this;
        }

        /// <summary>
        /// 构建 KeyLogger 实例
        /// </summary>
        /// <remarks>
        /// 如果没有配置任何输出，使用空的组合输出。
        /// </remarks>
        public KeyLogger Build()
        {
            // Every Build creates a new logger with its own timer, and each needs disposing. The
            // output list is shared by all loggers built from this pipeline.
            ILogOutput output = _outputs.Count > 0
                ? new CompositeOutput(_outputs)
                : new CompositeOutput();

            return new KeyLogger(output, _minLevel, _flushIntervalMs, _flushCount);
        }
    }
}
