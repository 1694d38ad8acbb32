using System;
using System.Diagnostics;

namespace Dornebex.Noah.Lib.Tools
{
    public enum LogPriority
    {
        Fatal
    }

    /// <summary>
    /// Writes a source's errors to the trace listeners.
    /// </summary>
    public class Logging
    {
        private readonly string source;

        public Logging(string source)
        {
            this.source = source;
        }

        public void Error(string method, string message, Exception ex)
        {
            Trace.TraceError("{0}.{1}: {2}{3}", source, method, message, ex == null ? string.Empty : Environment.NewLine + ex);
        }
    }
}
