using System;
using System.Collections.Generic;
using Core.CommandLine.Options;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.CommandLine
{
    public class CommandLineParser
    {
        public CommandLineParser(ILogger logger, IFileSystem fileSystem)
        {
        }

        public IEnumerable<ICommandLineOption> AvailableOptions => throw new NotImplementedException("issue 3");

        public void Parse(string[] args, Config.Config config)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
