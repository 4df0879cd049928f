/*
 * Owns one DriverBundle for each of five embedded driver zips and unpacks them into folders.
 * LoadBundles unpacks all five into the data directory, logging and skipping failures.
 * ExtractDriverPackageAsync unpacks one bundle elsewhere on a worker thread. Both rewrite the
 * bundle's Path and IsExtracted, so a bundle always describes its latest extraction.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using Core.EmbeddedResources;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.Driver
{
    /// <summary>
    /// The embedded driver bundles, each unpacked into a folder named after it.
    /// </summary>
    public class DriverRepository : IDriverRepository
    {
        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _extractor;
        private readonly IFileSystem _fileSystem;

        public DriverRepository(ILogger logger, IEmbeddedResourceExtractor extractor, IFileSystem fileSystem)
        {
            _logger = logger;
            _extractor = extractor;
            _fileSystem = fileSystem;
        }

        public IDriverBundle VmdDriver { get; } = new DriverBundle(EmbeddedResource.VmdDriver);
        public IDriverBundle LegacyDriver { get; } = new DriverBundle(EmbeddedResource.LegacyDriver);
        public IDriverBundle HsaComponent { get; } = new DriverBundle(EmbeddedResource.HsaComponent);
        public IDriverBundle HsaExtension { get; } = new DriverBundle(EmbeddedResource.HsaExtension);
        public IDriverBundle PinningComponent { get; } = new DriverBundle(EmbeddedResource.PinningComponent);

        /// <summary>
        /// A bundle that fails to unpack is logged and stays not extracted.
        /// </summary>
        public void LoadBundles(ISecureDirectory dataDirectory)
        {
            foreach (var bundle in new[] { VmdDriver, LegacyDriver, HsaComponent, HsaExtension, PinningComponent })
            {
                try
                {
                    // The cast needs a DriverBundle; the five properties above always hold one.
                    Extract((DriverBundle)bundle, dataDirectory);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Driver bundle {bundle.Name} not extracted.");
                }
            }
        }

        public Task ExtractDriverPackageAsync(IDriverBundle bundle, ISecureDirectory directory)
        {
            // Re-extracting moves the bundle's Path to the new directory; an exception surfaces
            // through the returned task.
            return Task.Run(() => Extract((DriverBundle)bundle, directory));
        }

        private void Extract(DriverBundle bundle, ISecureDirectory directory)
        {
            // A data directory at C:\data gives VmdDriver the path C:\data\VmdDriver, because Name
            // is the enum member's name.
            bundle.Path = _fileSystem.Path.Combine(directory.SecurePath, bundle.Name);
            // Reset first, so a failed extraction leaves IsExtracted false even after an earlier
            // success; it becomes true only after every entry is written.
            bundle.IsExtracted = false;
            _logger.Info($"Extracting driver bundle {bundle.Name} to {bundle.Path}");
            using (var archive = new ZipArchive(_extractor.Open(bundle.Resource)))
            {
                foreach (var entry in archive.Entries)
                {
                    var target = _fileSystem.Path.Combine(bundle.Path, entry.FullName);
                    // Entries may sit in subfolders, so each file's parent folder is created
                    // first; creating a folder that already exists does not fail.
                    _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(target));
                    using (var source = entry.Open())
                    using (var file = _fileSystem.File.Create(target))
                    {
                        source.CopyTo(file);
                    }
                }
            }

            bundle.IsExtracted = true;
        }
    }
}
