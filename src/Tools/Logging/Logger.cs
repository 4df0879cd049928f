using System;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace SetupRST.Tools.Logging
{
    public class Logger : ILogger
    {
        public Logger(ILoggerConfig config, ObjectDecoder objectDecoder, LogEntryFormatter formatter,
            IFileSystem fileSystem, Func<string, ISecureDirectory> directoryFactory)
        {
        }

        public void Info(string message) => throw new NotImplementedException("issue 3");
        public void Warn(string message) => throw new NotImplementedException("issue 3");
        public void Warn(Exception exception, string message) => throw new NotImplementedException("issue 3");
        public void Error(string message) => throw new NotImplementedException("issue 3");
        public void Error(Exception exception) => throw new NotImplementedException("issue 3");
        public void Error(Exception exception, string message) => throw new NotImplementedException("issue 3");
        public void ChangeConfig(ILoggerConfig config) => throw new NotImplementedException("issue 3");
    }
}
