using System;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.Driver
{
    public class DriverRepository : IDriverRepository
    {
        public DriverRepository(ILogger logger, IEmbeddedResourceExtractor extractor, IFileSystem fileSystem)
        {
        }

        public IDriverBundle VmdDriver => throw new NotImplementedException("issue 4");
        public IDriverBundle LegacyDriver => throw new NotImplementedException("issue 4");
        public IDriverBundle HsaComponent => throw new NotImplementedException("issue 4");
        public IDriverBundle HsaExtension => throw new NotImplementedException("issue 4");
        public IDriverBundle PinningComponent => throw new NotImplementedException("issue 4");

        public void LoadBundles(ISecureDirectory dataDirectory) => throw new NotImplementedException("issue 4");

        public Task ExtractDriverPackageAsync(IDriverBundle bundle, ISecureDirectory directory) => throw new NotImplementedException("issue 4");
    }
}
