using System;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.DriverInjection
{
    public class DriverInjector : IDriverInjector
    {
        public DriverInjector(ILogger logger, IFileSystem fileSystem, ICimHelper cimHelper, Func<string, ISecureDirectory> directoryFactory)
        {
        }

        public Task InjectDriverToRecoveryPartitionsAsync(IInfDocument infDocument, IProgress<int> progress) => throw new NotImplementedException("issue 5");
    }
}
