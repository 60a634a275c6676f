using System;
using System.Diagnostics;

namespace Zoo.Models.Logging.Interfaces
{
    /// <summary>
    /// A logger that a caller of the library hands to ZooModelsLogger.ExtendedLogger; every
    /// message written to the trace is passed on to it as well.
    /// </summary>
    public interface IExtendedLogger
    {
        void LogError(TraceSwitch LogTraceSwitch, string Message, string ParameterInformation, string StackTrace, int ErrorCode, int ErrorSeverity);
        void LogError(TraceSwitch LogTraceSwitch, string Message);
        void LogInfo(TraceSwitch LogTraceSwitch, string Message);
        void LogTiming(TraceSwitch LogTraceSwitch, string Message, TimeSpan Timing);
        void LogVerbose(TraceSwitch LogTraceSwitch, string Message);
        void LogVerbose(TraceSwitch LogTraceSwitch, string Message, DateTime StartTime, bool Indent);
        void LogWarning(TraceSwitch LogTraceSwitch, string Message);
    }
}
