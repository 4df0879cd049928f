using System;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.Core.EmbeddedResource;

namespace SetupRST.Tools
{
    public class LicenseLoader : ILicenseLoader
    {
        public LicenseLoader(IEmbeddedResourceExtractor extractor)
        {
        }

        public string LicenseText => throw new NotImplementedException("issue 8");

        public Task LoadLicenseAsync() => throw new NotImplementedException("issue 8");
    }
}
