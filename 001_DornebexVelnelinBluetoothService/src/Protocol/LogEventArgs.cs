using System;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    /// <summary>
    /// The OnLog event handler member triggered for each log request.
    /// </summary>
    /// <param name="source">The source generating the log</param>
    /// <param name="e">The log data</param>
    public delegate void LogEventHandler(ILog source, LogEventArgs e);

    /// <summary>
    /// Log from ILog event handler
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Log timestamp
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Source module name responsible for the log
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// Log type: Debug, Info, Warn, Error, Status, Frame, Exception, Device or None
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Text associated with the log
        /// </summary>
        public string LogLine { get; private set; }

        /// <summary>
        /// LogEventArgs constructor
        /// 
        /// </summary>
        /// <param name="moduleName">The source module name</param>
        /// <param name="type">The log type</param>
        /// <param name="logLine">The log text or a formatting string</param>
        /// <param name="args">Optionnal values used in LogLine formatting</param>
        public LogEventArgs(string moduleName, string type, string logLine, params object[] args)
        {
            this.Timestamp = DateTime.UtcNow;
            this.ModuleName = moduleName;
            this.Type = type;
            if (args?.Length > 0)
            {
                this.LogLine = String.Format(logLine, args);
            }
            else
            {
                this.LogLine = logLine;
            }
        }

        /// <summary>
        /// Stringify all informations
        /// </summary>
        /// <returns></returns> string
        public override string ToString()
        {
            return String.Format("{0:HH:mm:ss.fff}\t{1}\t{2}\t{3}", Timestamp, ModuleName, Type, LogLine);
        }
    }
}
