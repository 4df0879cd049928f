using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;

namespace Core.DowngradeGuard
{
    public class DowngradeGuardAggregate : IDowngradeGuard
    {
        public DowngradeGuardAggregate(IDowngradeGuard msiDowngradeGuard, IDowngradeGuard regDowngradeGuard)
        {
        }

        public Task<bool> IsAllowedAsync(Version version) => throw new NotImplementedException("issue 6");

        public Task InstallAsync() => throw new NotImplementedException("issue 6");
    }
}
