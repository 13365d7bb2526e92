/*
 * Reads standard input to its end and makes one log call per well-formed line on a file pipeline
 * that keeps Info and above. Any other line goes to standard error.
 */
using System;
using Tools.CQ.LI.Logging;

namespace Tools.CQ.LI.Example
{
    /// <summary>
    /// Logs each line of standard input, written as "Key Level Message", to {root}/yyyy/MM/dd/{Key}.log,
    /// root being the first argument.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var root = args.Length > 0 ? args[0] : null;
            using (var logger = new LogPipeline().WriteTo.File(root).SetMinimumLevel(LogLevel.Info).Build())
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // A count of 3 keeps spaces in the message: "Net Warn link down" gives Net,
                    // Warn and "link down".
                    var parts = line.Split(new[] { ' ' }, 3);
                    // The level must be an exact, case-sensitive LogLevel name, so "warn" or "2"
                    // is skipped.
                    if (parts.Length < 3 || !Enum.IsDefined(typeof(LogLevel), parts[1]))
                    {
                        Console.Error.WriteLine($"Skipped, not \"Key Level Message\": {line}");
                        continue;
                    }
                    logger.Log(parts[0], parts[2], (LogLevel)Enum.Parse(typeof(LogLevel), parts[1]));
                }
            }
        }
    }
}
