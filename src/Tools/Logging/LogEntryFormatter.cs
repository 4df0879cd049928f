using System;

namespace SetupRST.Tools.Logging
{
    public class LogEntryFormatter
    {
        public LogEntryFormatter(LogOutputField[] fields, string dateFormat, string separator)
        {
        }

        public string Format(string level, DateTime time, string message)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
