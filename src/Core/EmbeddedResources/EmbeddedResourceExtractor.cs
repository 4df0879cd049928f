/*
 * Reads payloads embedded in this assembly by manifest resource name, either as a stream or copied
 * to a file.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Logging;

namespace Core.EmbeddedResources
{
    /// <summary>
    /// Reads the payloads embedded in this assembly.
    /// </summary>
    public class EmbeddedResourceExtractor : IEmbeddedResourceExtractor
    {
        private readonly ILogger _logger;

        public EmbeddedResourceExtractor(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream Open(EmbeddedResource resource)
        {
            // EmbeddedResource.License maps to "SetupRST.Payload.License"; a missing resource
            // throws FileNotFoundException instead of returning null.
            var name = $"SetupRST.Payload.{resource}";
            return typeof(EmbeddedResourceExtractor).Assembly.GetManifestResourceStream(name)
                ?? throw new FileNotFoundException($"Embedded resource {name} not found.");
        }

        public async Task ExtractToFileAsync(EmbeddedResource resource, string path)
        {
            _logger.Info($"Extracting {resource} to {path}");
            using (var source = Open(resource))
            using (var target = File.Create(path))
            {
                await source.CopyToAsync(target);
            }
        }
    }
}
