namespace Tools.CQ.LI.Service
{
    /// <summary>
    /// Key 日志查看器使用的级别，与 LogLevel 同名，由 LogKeyLevelConverter 按名称映射
    /// </summary>
    public enum LogKeyLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
