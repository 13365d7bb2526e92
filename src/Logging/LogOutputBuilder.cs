using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 输出选择器 —— 通过 <c>.WriteTo.File()</c> / <c>.WriteTo.Debug()</c> / <c>.WriteTo.Collection()</c> 链式指定日志输出目标
    /// </summary>
    /// <remarks>
    /// 类似 Serilog 的 <c>.WriteTo.Console()</c> / <c>.WriteTo.File()</c>，
    /// 每个方法返回 <see cref="LogPipeline"/> 自身，支持继续链式调用或 Build()。
    /// </remarks>
    public class LogOutputBuilder
    {
        /// <summary>
        /// Returned by every method so configuration can continue in the chain.
        /// </summary>
        private readonly LogPipeline _pipeline;
        /// <summary>
        /// Adds an output to the pipeline's list; the builder keeps no list of its own.
        /// </summary>
        private readonly Action<ILogOutput> _register;

        internal LogOutputBuilder(LogPipeline pipeline, Action<ILogOutput> register)
        {
            _pipeline = pipeline;
            _register = register;
        }

        /// <summary>
        /// 输出到文件 —— 按 {rootPath}/{yyyy}/{MM}/{dd}/{Key}.log 存储
        /// </summary>
        public LogPipeline File(string rootPath = null)
        {
            // Each call adds another output, so calling File twice writes every record twice.
            _register(new FileLogOutput(rootPath));
            return _pipeline;
        }

        /// <summary>
        /// 输出到调试窗口（System.Diagnostics.Debug.WriteLine）
        /// </summary>
        public LogPipeline Debug()
        {
            _register(new DebugLogOutput());
            return _pipeline;
        }

        /// <summary>
        /// 输出到可观察集合（WPF ObservableCollection）——调用方传入集合和 UI Dispatcher
        /// </summary>
        /// <param name="collection">目标 ObservableCollection</param>
        /// <param name="dispatcher">UI 线程的 Dispatcher</param>
        /// <param name="maxEntries">最大条目数（防止内存溢出）</param>
        public LogPipeline Collection(ObservableCollection<LogRecord> collection, Dispatcher dispatcher, int maxEntries = 10000)
        {
            // Each record is pushed to the given collection through the dispatcher, capped at
            // maxEntries.
            _register(new CollectionLogOutput(collection, maxEntries, dispatcher));
            return _pipeline;
        }

        /// <summary>
        /// 输出到自定义输出（实现 <see cref="ILogOutput"/> 接口）
        /// </summary>
        public LogPipeline Custom(ILogOutput output)
        {
            // The output is registered as given and is disposed with the logger.
            _register(output);
            return _pipeline;
        }
    }
}
