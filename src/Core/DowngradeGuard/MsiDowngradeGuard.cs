/*
 * Uses an MSI upgrade code as a version marker. IsAllowedAsync refuses when any installed product
 * related to that code has a higher version than the one asked about. InstallAsync extracts the
 * embedded guard package into a fresh secure directory and installs it. Both methods run their MSI
 * calls on the thread pool.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.EmbeddedResources;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.DowngradeGuard
{
    /// <summary>
    /// Guards with the guard package: an installed product of its upgrade code that is newer than
    /// the kit refuses it. The package (src/Payloads/DowngradeGuard/guard.wxs) carries the kit
    /// version.
    /// </summary>
    public class MsiDowngradeGuard : IDowngradeGuard
    {
        public const string UpgradeCode = "{A74DB4FD-EABC-41C2-9FB0-F64EBC3C6438}";

        private readonly ILogger _logger;
        private readonly Func<ISecureDirectory> _directoryFactory;
        private readonly IEmbeddedResourceExtractor _extractor;
        private readonly IMsiApi _msiApi;
        private readonly IGlobalAtomApi _globalAtomApi;

        public MsiDowngradeGuard(ILogger logger, Func<ISecureDirectory> directoryFactory,
            IEmbeddedResourceExtractor extractor, IMsiApi msiApi, IGlobalAtomApi globalAtomApi)
        {
            _logger = logger;
            _directoryFactory = directoryFactory;
            _extractor = extractor;
            _msiApi = msiApi;
            _globalAtomApi = globalAtomApi;
        }

        public Task<bool> IsAllowedAsync(Version version) => Task.Run(() =>
            !_msiApi.GetRelatedProducts(UpgradeCode).Any(product =>
            {
                var installed = _msiApi.GetProductVersion(product);
                _logger.Info($"Installed guard {product}: {installed}");
                // Only a strictly higher version refuses. With installed 2.1 and version 2.0 the
                // result is false; an equal version, or no related product at all, allows.
                return installed > version;
            }));

        public async Task InstallAsync()
        {
            // The directory object is disposed once the install returns or throws.
            using (var directory = _directoryFactory())
            {
                var packagePath = Path.Combine(directory.SecurePath, "guard.msi");
                await _extractor.ExtractToFileAsync(EmbeddedResource.DowngradeGuardPackage, packagePath);
                if (await Task.Run(() => _msiApi.InstallPackage(packagePath)))
                {
                    // A true result from InstallPackage adds the global atom named by
                    // RebootPendingApi.AtomName; a false one adds nothing.
                    _globalAtomApi.Add(RebootPendingApi.AtomName);
                }
            }
        }
    }
}
