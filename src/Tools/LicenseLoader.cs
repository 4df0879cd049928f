using System.IO;
using System.Threading.Tasks;
using Core.EmbeddedResources;
using Interfaces;
using Interfaces.Core.EmbeddedResource;

namespace SetupRST.Tools
{
    /// <summary>
    /// Reads the licence text from its embedded payload.
    /// </summary>
    public class LicenseLoader : ILicenseLoader
    {
        private readonly IEmbeddedResourceExtractor _extractor;

        public LicenseLoader(IEmbeddedResourceExtractor extractor)
        {
            _extractor = extractor;
        }

        public string LicenseText { get; private set; }

        /// <summary>
        /// Reads the payload only the first time.
        /// </summary>
        public async Task LoadLicenseAsync()
        {
            if (LicenseText != null)
            {
                return;
            }

            using (var reader = new StreamReader(_extractor.Open(EmbeddedResource.License)))
            {
                LicenseText = await reader.ReadToEndAsync();
            }
        }
    }
}
