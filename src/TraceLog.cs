/*
 * Routes leveled log calls to Android's Log class through one private dispatcher. The level-named
 * methods always log. The Trace-prefixed ones carry Conditional attributes, so the compiler drops
 * calls to them unless the calling build defines a matching symbol. TRACE_ALL keeps all five,
 * TRACE keeps TraceDebug through TraceError, and DEBUG keeps only TraceError. Unexpected logs an
 * exception's type name at error level.
 */
using System;
using System.Diagnostics;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    ///     log functions with conditional compilation based on log level
    ///     these all call out to platform-specific logging mechanisms
    /// </summary>
    public static class TraceLog
    {
        /// <summary>
        /// The enum is private, so levels are chosen only inside this class; _Log maps each value
        /// to the Android method of the same name.
        /// </summary>
        private enum LogLevel
        {
            Verbose,
            Debug,
            Info,
            Warn,
            Error
        }

        //---   Basic logging method   ---//
        public static void Verbose(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Verbose, tag, format, args);
        }

        public static void Debug(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Debug, tag, format, args);
        }

        public static void Info(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Info, tag, format, args);
        }

        public static void Warn(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Warn, tag, format, args);
        }

        public static void Error(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Error, tag, format, args);
        }


        //---   Trace(Level) Methods -- excluded from non-debug builds   ---//
        [Conditional("TRACE_ALL")]
        public static void TraceVerbose(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Verbose, tag, format, args);
        }

        /// <summary>
        /// Conditional attributes combine as alternatives, so defining either symbol keeps the
        /// call. They are resolved where the caller is compiled, so the symbol must be defined in
        /// the calling project.
        /// </summary>
        [Conditional("TRACE_ALL"), Conditional("TRACE")]
        public static void TraceDebug(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Debug, tag, format, args);
        }

        [Conditional("TRACE_ALL"), Conditional("TRACE")]
        public static void TraceInfo(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Info, tag, format, args);
        }

        [Conditional("TRACE_ALL"), Conditional("TRACE")]
        public static void TraceWarn(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Warn, tag, format, args);
        }

        /// <summary>
        /// DEBUG is added here so error traces survive ordinary debug builds even without TRACE.
        /// </summary>
        [Conditional("TRACE_ALL"), Conditional("TRACE"), Conditional("DEBUG")]
        public static void TraceError(string tag, string format, params object[] args)
        {
            _Log(LogLevel.Error, tag, format, args);
        }

        public static void Unexpected(string tag, Exception e, string methodName = null)
        {
            // A null exception logs nothing instead of throwing.
            if (e == null) return;

            // Only the type name is logged, not the message or stack. With methodName "Load" the
            // text reads "Unexpected: IOException in Load". With a blank name, both trailing
            // arguments are null and format as empty, giving "Unexpected: IOException".
            _Log(LogLevel.Error,
                tag,
                "Unexpected: {0}{1}{2}",
                e.GetType().Name,
                (string.IsNullOrWhiteSpace(methodName) ? null : " in "),
                methodName);
        }


        private static void _Log(LogLevel lvl, string tag, string format, params object[] args)
        {
            // A null args array is replaced with a one-element array holding null, so the platform
            // call always receives an array.
            args = args ?? new object[1];

            switch (lvl)
            {
                case LogLevel.Verbose:
                // This shares the Verbose branch, so any level value outside the five falls back
                // to verbose output.
                default:
                    global::Android.Util.Log.Verbose(tag, format, args);
                    break;
                case LogLevel.Debug:
                    global::Android.Util.Log.Debug(tag, format, args);
                    break;
                case LogLevel.Info:
                    global::Android.Util.Log.Info(tag, format, args);
                    break;
                case LogLevel.Warn:
                    global::Android.Util.Log.Warn(tag, format, args);
                    break;
                case LogLevel.Error:
                    global::Android.Util.Log.Error(tag, format, args);
                    break;
            }
        }
    }
}
