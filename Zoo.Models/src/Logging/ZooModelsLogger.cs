/*
 * Formats log lines as pipe-separated level, date, time and message. Each line is written either
 * through System.Diagnostics.Trace, gated by a TraceSwitch, or straight to a TraceSource's
 * listeners, gated by that source's switch level. The TraceSwitch overloads also pass every call
 * on to the optional ExtendedLogger, whatever the switch level; the TraceSource overloads do not.
 * The helper overloads without a switch argument use the static traceSwitch. Every overload that
 * takes a switch or source catches and discards its own exceptions, so a logging failure never
 * reaches the caller.
 */
using System;
using System.Diagnostics;
using System.Text;
using Zoo.Models.Logging.Interfaces;

namespace Zoo.Models.Logging
{
    public static class ZooModelsLogger
    {
        /// <summary>
        /// Its level is read from the "Application" switch entry in the application's
        /// configuration; without one, the switch is Off and the Trace output below is suppressed.
        /// </summary>
        public static TraceSwitch traceSwitch = new TraceSwitch("Application", "Application Logging");

        /// <summary>
        /// Optional and null by default; the null-conditional calls below then skip forwarding.
        /// </summary>
        public static IExtendedLogger ExtendedLogger;

        #region Private Methods

        /// <summary>
        /// Produces "Level|short date|long time|message" in the current culture, for example
        /// "Error|&lt;date&gt;|&lt;time&gt;|Disk full", using local time.
        /// </summary>
        private static string BuildLogString(TraceLevel traceLevel, string Message)
        {
            StringBuilder sb = new StringBuilder(traceLevel.ToString() + "|");
            sb.Append(DateTime.Now.ToShortDateString() + "|");
            sb.Append(DateTime.Now.ToLongTimeString() + "|");
            sb.Append(Message);

            return sb.ToString();
        }

        private static string BuildLogStringWithDateTime(TraceLevel traceLevel, string Message, DateTime dtStartDate)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(BuildLogString(traceLevel, Message));
            sb.Append(" (took ");

            // Elapsed time is measured against local DateTime.Now, so StartTime must also be
            // local. A start 1.5 seconds ago gives " (took 1500)" in whole milliseconds,
            // truncated.
            TimeSpan ts = DateTime.Now - dtStartDate;
            sb.Append(((long)ts.TotalMilliseconds).ToString());
            sb.Append(")");

            return sb.ToString();
        }

        private static string BuildTimingString(string Message, TimeSpan Timing)
        {
            StringBuilder sb = new StringBuilder("Timing|");
            sb.Append(DateTime.Now.ToShortDateString() + "|");
            sb.Append(DateTime.Now.ToShortTimeString() + "|");
            sb.Append(Message + "|");
            // Written in seconds, not milliseconds: a 2.5 second span is appended as 2.5.
            sb.Append(Timing.TotalSeconds);

            return sb.ToString();
        }

        #endregion

        #region Public Methods

        #region TraceSwitch

        /// <summary>
        /// ErrorCode uses int.MinValue to mean "not supplied", in which case no Error Code line is
        /// written. The Severity text follows the message on the same line, and each later entry
        /// ends with a newline.
        /// </summary>
        public static void LogError(TraceSwitch LogTraceSwitch, string Message, string ParameterInformation, string StackTrace, int ErrorCode = int.MinValue, int ErrorSeverity = 2)
        {
            try
            {
                StringBuilder sb = new StringBuilder(BuildLogString(TraceLevel.Error, Message));
                sb.AppendLine(string.Format("Severity: {0}", ErrorSeverity));
                if (ErrorCode != int.MinValue)
                    sb.AppendLine(string.Format("Error Code: {0}", ErrorCode));
                sb.AppendLine("Parameter Info: " + ParameterInformation);
                sb.AppendLine("Stack: " + StackTrace);

                System.Diagnostics.Trace.WriteLineIf(LogTraceSwitch.TraceError, sb.ToString());
                // This is called whether or not TraceError allowed the Trace write, so the
                // extended logger sees every call.
                ExtendedLogger?.LogError(LogTraceSwitch, Message, ParameterInformation, StackTrace, ErrorCode, ErrorSeverity);
            }
            catch { }
        }

        public static void LogError(TraceSwitch LogTraceSwitch, string Message)
        {
            try
            {
                Trace.WriteLineIf(LogTraceSwitch.TraceError, BuildLogString(TraceLevel.Error, Message));
                ExtendedLogger?.LogError(LogTraceSwitch, Message);
            }
            catch { }
        }

        public static void LogError(TraceSwitch LogTraceSwitch, string Message, Exception exception)
        {
            try
            {
                StringBuilder sb = new StringBuilder(Message);
                if (exception == null)
                {
                    // A null exception logs the message alone; the path below would give the same
                    // text, because ExceptionToString returns an empty string for null.
                    LogError(LogTraceSwitch, sb.ToString());
                    return;
                }

                sb.Append(ExceptionToString(exception));

                LogError(LogTraceSwitch, sb.ToString());
            }
            catch { }
        }

        public static void LogInfo(TraceSwitch LogTraceSwitch, string Message)
        {
            try
            {
                Trace.WriteLineIf(LogTraceSwitch.TraceInfo, BuildLogString(TraceLevel.Info, Message));
                ExtendedLogger?.LogInfo(LogTraceSwitch, Message);
            }
            catch { }
        }

        public static void LogTiming(TraceSwitch LogTraceSwitch, string Message, TimeSpan Timing)
        {
            try
            {
                Trace.WriteLineIf(LogTraceSwitch.TraceVerbose, BuildTimingString(Message, Timing));
                ExtendedLogger?.LogTiming(LogTraceSwitch, Message, Timing);
            }
            catch { }
        }

        public static void LogVerbose(TraceSwitch LogTraceSwitch, string Message)
        {
            try
            {
                Trace.WriteLineIf(LogTraceSwitch.TraceVerbose, BuildLogString(TraceLevel.Verbose, Message));
                ExtendedLogger?.LogVerbose(LogTraceSwitch, Message);
            }
            catch { }
        }

        public static void LogVerbose(TraceSwitch LogTraceSwitch, string Message, DateTime StartTime, Boolean Indent)
        {
            try
            {
                if (Indent)
                {
                    // Trace.Indent changes the indent level shared by all Trace listeners, so it
                    // is undone right after the single write.
                    Trace.Indent();
                }

                Trace.WriteLineIf(LogTraceSwitch.TraceVerbose, BuildLogStringWithDateTime(TraceLevel.Verbose, Message, StartTime));

                if (Indent)
                {
                    Trace.Unindent();
                }

                ExtendedLogger?.LogVerbose(LogTraceSwitch, Message, StartTime, Indent);
            }
            catch { }
        }

        public static void LogWarning(TraceSwitch LogTraceSwitch, string Message)
        {
            try
            {
                Trace.WriteLineIf(LogTraceSwitch.TraceWarning, BuildLogString(TraceLevel.Warning, Message));

                ExtendedLogger?.LogWarning(LogTraceSwitch, Message);
            }
            catch { }
        }

        public static void LogWarning(TraceSwitch LogTraceSwitch, string Message, Exception exception)
        {
            try
            {
                StringBuilder sb = new StringBuilder(Message);
                // A null exception adds nothing, because ExceptionToString returns an empty
                // string.
                sb.Append(ExceptionToString(exception));

                LogWarning(LogTraceSwitch, sb.ToString());
            }
            catch { }
        }

        #endregion

        #region TraceSource

        private static void ListenerWrite(TraceSource LogTraceSource, SourceLevels LogLevel, string Message)
        {
            // SourceLevels values grow as levels widen (Error 3, Warning 7, Information 15,
            // Verbose 31), but All is -1, so it needs its own check before the comparison. With
            // the switch at Warning (7), an Information message (15) is dropped and an Error
            // message (3) is written. Off (0) drops everything.
            if (LogTraceSource.Switch.Level != SourceLevels.All && (LogLevel > LogTraceSource.Switch.Level || LogTraceSource.Switch.Level == SourceLevels.Off)) return;
            // Writing to the listeners directly bypasses any TraceSource filters; each listener is
            // flushed after every line.
            foreach (TraceListener tlListener in LogTraceSource.Listeners)
            {
                tlListener.WriteLine(Message);
                tlListener.Flush();
            };
        }

        /// <summary>
        /// Builds the same text as the TraceSwitch LogError overload with the same parameters, but
        /// it is only filtered by the source level and never forwarded to ExtendedLogger.
        /// </summary>
        public static void LogError(TraceSource LogTraceSource, string Message, string ParameterInformation, string StackTrace, int ErrorCode = int.MinValue, int ErrorSeverity = 2)
        {
            try
            {
                StringBuilder sb = new StringBuilder(BuildLogString(TraceLevel.Error, Message));
                sb.AppendLine(string.Format("Severity: {0}", ErrorSeverity));
                if (ErrorCode != int.MinValue)
                    sb.AppendLine(string.Format("Error Code: {0}", ErrorCode));
                sb.AppendLine("Parameter Info: " + ParameterInformation);
                sb.AppendLine("Stack: " + StackTrace);
                ListenerWrite(LogTraceSource, SourceLevels.Error, sb.ToString());
            }
            catch { }
        }

        public static void LogError(TraceSource LogTraceSource, string Message)
        {
            try
            {
                ListenerWrite(LogTraceSource, SourceLevels.Error, BuildLogString(TraceLevel.Error, Message));
            }
            catch { }
        }

        public static void LogError(TraceSource LogTraceSource, string Message, Exception exception)
        {
            try
            {
                StringBuilder sb = new StringBuilder(Message);
                if (exception == null)
                {
                    LogError(LogTraceSource, sb.ToString());
                    return;
                }

                sb.Append(ExceptionToString(exception));

                LogError(LogTraceSource, sb.ToString());
            }
            catch { }
        }

        public static void LogInfo(TraceSource LogTraceSource, string Message)
        {
            try
            {
                ListenerWrite(LogTraceSource, SourceLevels.Information, BuildLogString(TraceLevel.Info, Message));
            }
            catch { }
        }

        public static void LogTiming(TraceSource LogTraceSource, string Message, TimeSpan Timing)
        {
            try
            {
                ListenerWrite(LogTraceSource, SourceLevels.Verbose, BuildTimingString(Message, Timing));
            }
            catch { }
        }

        public static void LogVerbose(TraceSource LogTraceSource, string Message)
        {
            try
            {
                ListenerWrite(LogTraceSource, SourceLevels.Verbose, BuildLogString(TraceLevel.Verbose, Message));
            }
            catch { }
        }

        public static void LogVerbose(TraceSource LogTraceSource, string Message, DateTime StartTime, Boolean Indent)
        {
            try
            {
                if (Indent)
                {
                    // The indent is raised on every listener of the source and lowered again after
                    // the write.
                    foreach (TraceListener tlListener in LogTraceSource.Listeners) tlListener.IndentLevel++;
                }

                ListenerWrite(LogTraceSource, SourceLevels.Verbose, BuildLogStringWithDateTime(TraceLevel.Verbose, Message, StartTime));

                if (Indent)
                {
                    foreach (TraceListener tlListener in LogTraceSource.Listeners) tlListener.IndentLevel--;
                }
            }
            catch { }
        }

        public static void LogWarning(TraceSource LogTraceSource, string Message)
        {
            try
            {
                ListenerWrite(LogTraceSource, SourceLevels.Warning, BuildLogString(TraceLevel.Warning, Message));
            }
            catch { }
        }

        public static void LogWarning(TraceSource LogTraceSource, string Message, Exception exception)
        {
            try
            {
                StringBuilder sb = new StringBuilder(Message);
                sb.Append(ExceptionToString(exception));

                LogWarning(LogTraceSource, sb.ToString());
            }
            catch { }
        }

        #endregion

        #endregion

        #region Helper methods

        /// <summary>
        /// The helper overloads below all use the static traceSwitch, so they follow its configured
        /// level and also forward to ExtendedLogger.
        /// </summary>
        public static void LogError(string Message)
        {
            LogError(traceSwitch, Message);
        }

        public static void LogError(string Message, Exception exception)
        {
            LogError(traceSwitch, Message, exception);
        }

        public static void LogInfo(string Message)
        {
            LogInfo(traceSwitch, Message);
        }

        public static void LogTiming(string Message, TimeSpan Timing)
        {
            LogTiming(traceSwitch, Message, Timing);
        }

        public static void LogVerbose(string Message)
        {
            LogVerbose(traceSwitch, Message);
        }
        public static void LogVerbose(string Message, DateTime StartTime, bool Indent)
        {
            LogVerbose(traceSwitch, Message, StartTime, Indent);
        }

        public static void LogWarning(string Message)
        {
            LogWarning(traceSwitch, Message);
        }

        public static void LogWarning(string Message, Exception exception)
        {
            LogWarning(traceSwitch, Message, exception);
        }
        /// <summary>
        /// Renders the exception's type and message and then one line per inner exception, each
        /// with its stack trace. An AggregateException is flattened so that nested aggregates list
        /// all their leaf exceptions. For any other type, the InnerException chain is walked to its
        /// end. The outer exception's own stack trace is not included.
        /// </summary>
        public static string ExceptionToString(Exception exception)
        {
            if (exception == null) return string.Empty;
            StringBuilder messageDetails = new StringBuilder();
            messageDetails.Append(string.Format("ExceptionType: {0} ExceptionMessage: {1}", exception.GetType(), exception.Message));
            if (exception is AggregateException aggregateException)
            {
                foreach (Exception iex in aggregateException.Flatten().InnerExceptions)
                {
                    // Null entries in the flattened list are skipped instead of throwing on
                    // GetType.
                    if (iex == null) continue;
                    messageDetails.AppendLine(string.Format("InnerException: ExceptionType: {0} ExceptionMessage: {1} StackTrace: {2}", iex.GetType(), iex.Message, iex.StackTrace));
                }
            }
            else
            {
                Exception innerException = exception;
                while (innerException.InnerException != null)
                {
                    messageDetails.AppendLine(string.Format("InnerException: ExceptionType: {0} ExceptionMessage: {1} StackTrace: {2}", innerException.InnerException.GetType(), innerException.InnerException.Message, innerException.InnerException.StackTrace));
                    innerException = innerException.InnerException;
                }
            }
            return messageDetails.ToString();
        }

        #endregion
    }
}
