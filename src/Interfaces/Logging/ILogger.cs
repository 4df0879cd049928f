using System;

namespace Interfaces.Logging
{
    public interface ILogger
    {
        void Info(string message);
        void Warn(string message);
        void Warn(Exception exception, string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(Exception exception, string message);

        /// <summary>
        /// Writes the following entries to the file that the new config names.
        /// </summary>
        void ChangeConfig(ILoggerConfig config);
    }
}
