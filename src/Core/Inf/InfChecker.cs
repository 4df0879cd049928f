using System;
using System.Threading.Tasks;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Logging;

namespace Core.Inf
{
    public class InfChecker : IInfChecker
    {
        public InfChecker(ILogger logger, IHardwareChecker hardwareChecker)
        {
        }

        public Task<bool> CanBeInstalledAsync(IInfDocument infDocument) => throw new NotImplementedException("issue 5");
    }
}
