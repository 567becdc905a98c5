// Logging of the application over NLog: everything goes to Logs\BackItUp.log under BIUCore.AppDataFolder.
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace BackItUp.NLogger
{
    /// <summary>
    /// The logging calls the application makes; NLogAdapter implements them over an NLog logger.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void InfoFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public static class LogHelper
    {
        /// <summary>
        /// Built on first use, so AppDataFolder.Current is read only when something first logs;
        /// Lazy's default mode runs the construction once even across threads.
        /// </summary>
        private static readonly Lazy<LogFactory> factory = new Lazy<LogFactory>(CreateFactory);
        /// <summary>
        /// One adapter over the logger named UI, shared by every caller of UILogger.
        /// </summary>
        private static readonly Lazy<ILog> uiLogger = new Lazy<ILog>(() => new global::NLogger.NLogAdapter(factory.Value.GetLogger("UI")));

        /// <summary>
        /// Gets the logger of the user interface.
        /// </summary>
        public static ILog UILogger
        {
            get { return uiLogger.Value; }
        }

        private static LogFactory CreateFactory()
        {
            // Each line holds the time, the level in upper case, the logger name, the thread id,
            // the message and, when one is logged, the exception's full text.
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(BIUCore.AppDataFolder.Current, "Logs", "BackItUp.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} [${threadid}] ${message} ${exception:format=tostring}",
            };

            var configuration = new LoggingConfiguration();
            // Every level from Debug through Fatal goes to this one file target.
            configuration.AddRule(LogLevel.Debug, LogLevel.Fatal, file);
            return new LogFactory { Configuration = configuration };
        }
    }
}
