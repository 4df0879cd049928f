using System.IO;
using System.Threading.Tasks;

namespace Interfaces.Core.EmbeddedResource
{
    public interface IEmbeddedResourceExtractor
    {
        /// <summary>
        /// The payload's bytes; the caller disposes the stream.
        /// </summary>
        Stream Open(global::Core.EmbeddedResources.EmbeddedResource resource);

        Task ExtractToFileAsync(global::Core.EmbeddedResources.EmbeddedResource resource, string path);
    }
}
