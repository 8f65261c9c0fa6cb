using System;
using System.IO;

namespace CustomControlLibrary
{
    /// <summary>
    /// Trace file for the whole program. Nothing is written until TraceFileOn has opened a file;
    /// every line is time-stamped, and with ShowTimings also carries the time since the line before.
    /// </summary>
    public static class LogDebug
    {
        public static bool ShowTimings = false;

        private static StreamWriter traceFile = null;
        private static DateTime lastLine = DateTime.Now;
        private static readonly object locker = new object();

        public static void TraceFileOn(string file, bool append)
        {
            lock (locker)
            {
                traceFile = new StreamWriter(file, append);
                traceFile.AutoFlush = true;
                lastLine = DateTime.Now;
            }
        }

        public static void WriteLine(string text)
        {
            lock (locker)
            {
                if (traceFile == null)
                    return;
                DateTime now = DateTime.Now;
                if (ShowTimings)
                    traceFile.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} (+{1:0}ms) {2}", now, (now - lastLine).TotalMilliseconds, text);
                else
                    traceFile.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", now, text);
                lastLine = now;
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            if (traceFile != null)
                WriteLine(string.Format(format, args));
        }
    }
}
