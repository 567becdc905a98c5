/*
 * Adapts an NLog Logger to the application's ILog: each public method picks a level and hands off
 * to one of two private helpers. Write logs the message through a fixed "{0}" format, so braces in
 * the text are not read as placeholders. WriteFormat passes the caller's format and arguments to
 * NLog unchanged.
 */
using System;
using BackItUp.NLogger;
using NLog;

namespace NLogger
{
    /// <summary>
    /// Writes the messages of an ILog to an NLog logger. A message that is an exception is logged
    /// with that exception.
    /// </summary>
    public sealed class NLogAdapter : ILog
    {
        private readonly Logger logger;

        public NLogAdapter(Logger logger)
        {
            this.logger = logger;
        }

        public void Debug(object message)
        {
            Write(LogLevel.Debug, message, null);
        }

        public void Debug(object message, Exception exception)
        {
            Write(LogLevel.Debug, message, exception);
        }

        public void DebugFormat(string format, params object[] args)
        {
            WriteFormat(LogLevel.Debug, format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            WriteFormat(LogLevel.Info, format, args);
        }

        public void Error(object message)
        {
            Write(LogLevel.Error, message, null);
        }

        public void Error(object message, Exception exception)
        {
            Write(LogLevel.Error, message, exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            WriteFormat(LogLevel.Error, format, args);
        }

        private void Write(LogLevel level, object message, Exception exception)
        {
            Exception messageException = message as Exception;
            // An exception passed explicitly wins over one passed as the message. For an exception
            // message only its Message text is written, with the exception attached. For example,
            // Error(ex) logs ex.Message together with ex's full details.
            logger.Log(level, exception ?? messageException, "{0}", messageException != null ? messageException.Message : message);
        }

        private void WriteFormat(LogLevel level, string format, object[] args)
        {
            logger.Log(level, format, args);
        }
    }
}
