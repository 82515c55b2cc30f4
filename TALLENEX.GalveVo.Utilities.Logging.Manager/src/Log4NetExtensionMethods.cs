/*
 * Adds overloads to log4net's ILog that take a callback instead of a message, so the text is built
 * only when that level is enabled. Each method checks the matching enabled flag and then runs the
 * callback once; when the level is off, the callback never runs and its formatting cost is
 * skipped.
 */
using log4net;
using System;

namespace TALLENEX.GalveVo.Utilities.Logging.Manager
{
    public static class Log4NetExtensionMethods
    {
        public static void Debug(this ILog log, Func<string> formattingCallback)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(formattingCallback());
            }
        }

        public static void Info(this ILog log, Func<string> formattingCallback)
        {
            if (log.IsInfoEnabled)
            {
                log.Info(formattingCallback());
            }
        }

        public static void Warn(this ILog log, Func<string> formattingCallback)
        {
            if (log.IsWarnEnabled)
            {
                log.Warn(formattingCallback());
            }
        }

        public static void Error(this ILog log, Func<string> formattingCallback)
        {
            if (log.IsErrorEnabled)
            {
                log.Error(formattingCallback());
            }
        }

        public static void Fatal(this ILog log, Func<string> formattingCallback)
        {
            if (log.IsFatalEnabled)
            {
                log.Fatal(formattingCallback());
            }
        }
    }
}
