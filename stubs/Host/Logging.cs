// Stands in for the host application's logger: it writes to the trace listeners.
using System;
using System.Diagnostics;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class Log
    {
        public static void Exception(Exception exception) => Trace.TraceError(exception.ToString());

        public static void Info(string format, params object[] args) => Trace.TraceInformation(format, args);
    }
}
