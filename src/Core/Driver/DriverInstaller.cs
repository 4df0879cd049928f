using System;
using System.Threading.Tasks;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Logging;

namespace Core.Driver
{
    public class DriverInstaller : IDriverInstaller
    {
        public DriverInstaller(ILogger logger, INativeDriverInstaller nativeDriverInstaller)
        {
        }

        public Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice) => throw new NotImplementedException("issue 5");
    }
}
