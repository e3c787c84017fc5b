// Stand-in for the maker's Quarovan.Standard library: collects the log messages of a run in one list.
using System.Collections.Generic;

namespace Quarovan.Standard.Logging
{
    public enum LogMessageType
    {
        Error,
        Warning,
        Information
    }

    public class LogMessage
    {
        public LogMessage(LogMessageType type, object subject, string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public static class LogManager
    {
        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static void Add(LogMessage message)
        {
            Messages.Add(message);
        }
    }
}
