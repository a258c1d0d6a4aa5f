/*
 * Each IAppLogger call is written as one line to the console. Error, Warning, Info and LogMM
 * differ only in the level tag and the message they pass to the shared Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.ICSCommon.Util.Logging
{
    public interface IAppLogger
    {
        string Error(string userName, string message, Exception exception = null);
        void Warning(string userName, string message, Exception exception = null);
        void Info(string userName, string message);
        void LogMM(string userName, string deviceId, string eventName, Dictionary<string, string> properties);
    }

    /// <summary>
    /// Writes one line per call to the console: level, user, message (and the exception's message).
    /// </summary>
    public class AppLogger : IAppLogger
    {
        public string Error(string userName, string message, Exception exception = null)
        {
            Write("ERROR", userName, message, exception);
            // Returns the message unchanged, letting the caller pass on the text it has just
            // logged.
            return message;
        }

        public void Warning(string userName, string message, Exception exception = null)
        {
            Write("WARN", userName, message, exception);
        }

        public void Info(string userName, string message)
        {
            Write("INFO", userName, message, null);
        }

        public void LogMM(string userName, string deviceId, string eventName, Dictionary<string, string> properties)
        {
            // A null dictionary logs no values. Properties {a=1, b=2} with event Boot on device D1
            // give "METRIC [u] Boot device:D1 a=1, b=2".
            var values = string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(m => m.Key + "=" + m.Value));
            Write("METRIC", userName, $"{eventName} device:{deviceId} {values}", null);
        }

        private static void Write(string level, string userName, string message, Exception exception)
        {
            // A null user name prints as "-"; only the exception's Message is appended, not its
            // type, stack trace or inner exceptions.
            var line = $"{level} [{userName ?? "-"}] {message}";
            if (exception != null)
            {
                line += " | " + exception.Message;
            }

            Console.WriteLine(line);
        }
    }
}
