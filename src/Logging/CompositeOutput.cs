/*
 * Fans each Write, Flush and Dispose call out to a list of outputs, one after another, so a
 * pipeline can treat many targets as one.
 */
using System.Collections.Generic;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 组合输出 —— 把 Write / Flush / Dispose 按注册顺序转给每个输出；没有输出时什么也不做
    /// </summary>
    public class CompositeOutput : ILogOutput
    {
        private readonly List<ILogOutput> _outputs;

        public CompositeOutput()
            : this(new List<ILogOutput>())
        {
        }

        /// <summary>
        /// The list is held by reference, so later additions or removals by the caller change which
        /// outputs get calls.
        /// </summary>
        public CompositeOutput(List<ILogOutput> outputs)
        {
            _outputs = outputs;
        }

        public void Write(LogRecord record)
        {
            // An exception from one output ends the loop, so the outputs after it miss that
            // record.
            foreach (var output in _outputs)
                output.Write(record);
        }

        public void Flush()
        {
            foreach (var output in _outputs)
                output.Flush();
        }

        public void Dispose()
        {
            foreach (var output in _outputs)
                output.Dispose();
        }
    }
}
