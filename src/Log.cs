/*
 * Static logger that writes to standard error with the level in brackets, dropping messages below
 * the shared Threshold.
 */
using System;

namespace Obravel.Logger
{
    public enum LogLevel
    {
        Info,
        Warning
    }

    public static class Log
    {
        /// <summary>
        /// This is public and mutable; setting it to Warning silences every i() call process-wide.
        /// </summary>
        public static LogLevel Threshold = LogLevel.Info;

        public static bool ShouldLog(LogLevel level)
        {
            return level >= Threshold;
        }

        /// <summary>
        /// The message is passed as an argument to "{0}", so braces inside it, as in "store {7}",
        /// are not read as format items; w() formats its own arguments.
        /// </summary>
        public static void i(string message)
        {
            Write(LogLevel.Info, "{0}", message);
        }

        public static void w(string format, params object[] args)
        {
            Write(LogLevel.Warning, format, args);
        }

        private static void Write(LogLevel level, string format, params object[] args)
        {
            if (ShouldLog(level))
            {
                Console.Error.WriteLine("[" + level + "] " + string.Format(format, args));
            }
        }
    }
}
