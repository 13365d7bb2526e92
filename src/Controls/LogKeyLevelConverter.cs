/*
 * Maps any enum value to the LogKeyLevel with the same name, ignoring case, and returns the
 * default (Debug unless one is passed) when no name matches.
 */
using System;
using Tools.CQ.LI.Service;

namespace Tools.CQ.LI.Controls
{
    public static class LogKeyLevelConverter
    {
        public static LogKeyLevel Convert(this Enum source, LogKeyLevel defaultLevel = LogKeyLevel.Debug)
        {
            return Enum.TryParse<LogKeyLevel>(source.ToString(), true, out var result) ? result : defaultLevel;
        }
    }
}
