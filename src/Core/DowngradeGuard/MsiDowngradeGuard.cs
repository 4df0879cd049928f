using System;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.DowngradeGuard
{
    public class MsiDowngradeGuard : IDowngradeGuard
    {
        public MsiDowngradeGuard(ILogger logger, Func<ISecureDirectory> directoryFactory,
            IEmbeddedResourceExtractor extractor, IMsiApi msiApi, IGlobalAtomApi globalAtomApi)
        {
        }

        public Task<bool> IsAllowedAsync(Version version) => throw new NotImplementedException("issue 6");

        public Task InstallAsync() => throw new NotImplementedException("issue 6");
    }
}
