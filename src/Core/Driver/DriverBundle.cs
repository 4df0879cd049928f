using Core.EmbeddedResources;
using Interfaces.Core.Driver;

namespace Core.Driver
{
    /// <summary>
    /// A driver package embedded as a zip, and the folder it was last extracted to.
    /// </summary>
    public class DriverBundle : IDriverBundle
    {
        public DriverBundle(EmbeddedResource resource)
        {
            Resource = resource;
        }

        public EmbeddedResource Resource { get; }
        public string Name => Resource.ToString();
        public string Path { get; set; }
        public bool IsExtracted { get; set; }
    }
}
