// Stands in for the host application's log: it writes to the standard error stream.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class Log
    {
        public static void Error(Exception exception) => Console.Error.WriteLine($"error: {exception}");

        public static void Debug(Exception exception) => Console.Error.WriteLine($"debug: {exception}");

        public static void Info(string format, params object[] arguments) => Console.Error.WriteLine("info: " + string.Format(format, arguments));
    }
}
