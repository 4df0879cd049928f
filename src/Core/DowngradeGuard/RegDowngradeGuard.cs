using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.DowngradeGuard
{
    public class RegDowngradeGuard : IDowngradeGuard
    {
        public RegDowngradeGuard(ILogger logger, IRegistryApi registryApi)
        {
        }

        public Task<bool> IsAllowedAsync(Version version) => throw new NotImplementedException("issue 6");

        public Task InstallAsync() => throw new NotImplementedException("issue 6");
    }
}
