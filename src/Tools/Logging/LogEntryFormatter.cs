/*
 * Builds one log line from a level, a time and a message, writing only the fields in the
 * configured list and in that list's order; Logger calls Format before it takes its lock.
 */
using System;
using System.Globalization;
using System.Linq;

namespace SetupRST.Tools.Logging
{
    /// <summary>
    /// Writes the given fields of an entry in their order, joined by the separator.
    /// </summary>
    public class LogEntryFormatter
    {
        private readonly LogOutputField[] _fields;
        private readonly string _dateFormat;
        private readonly string _separator;

        public LogEntryFormatter(LogOutputField[] fields, string dateFormat, string separator)
        {
            _fields = fields;
            _dateFormat = dateFormat;
            _separator = separator;
        }

        public string Format(string level, DateTime time, string message)
        {
            // Any field other than LEVEL or DATE_TIME yields the message, and a field listed twice
            // is written twice; the invariant culture keeps dates the same on every machine.
            return string.Join(_separator, _fields.Select(field => field switch
            {
                LogOutputField.LEVEL => level,
                LogOutputField.DATE_TIME => time.ToString(_dateFormat, CultureInfo.InvariantCulture),
                _ => message
            }));
        }
    }
}
