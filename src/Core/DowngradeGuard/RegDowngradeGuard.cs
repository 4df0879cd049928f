/*
 * Uses a string value under HKLM as a version marker. IsAllowedAsync compares the stored value
 * with the version asked about, and InstallAsync writes the kit version there as a string.
 */
using System;
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using SetupRST;

namespace Core.DowngradeGuard
{
    /// <summary>
    /// Guards with the installed version that BaseSetupProcedureMethods.SetInstalledVersionRegistry
    /// writes.
    /// </summary>
    public class RegDowngradeGuard : IDowngradeGuard
    {
        private const string VersionKeyPath = @"SOFTWARE\Intel\IRST";
        private const string VersionValueName = "Version";

        private readonly ILogger _logger;
        private readonly IRegistryApi _registryApi;

        public RegDowngradeGuard(ILogger logger, IRegistryApi registryApi)
        {
            _logger = logger;
            _registryApi = registryApi;
        }

        public Task<bool> IsAllowedAsync(Version version) => Task.Run(() =>
        {
            // The as cast turns a value that is not a string into null.
            var installed = _registryApi.GetValue(RegistryRootKeyName.LocalMachine, VersionKeyPath, VersionValueName) as string;
            _logger.Info($"Installed version in registry: {installed ?? "none"}");
            // Null or unparsable text allows, as does an equal or lower version. Only a parsed
            // version above the one asked about refuses; for example, a stored "3.0" refuses 2.5.
            return !(Version.TryParse(installed, out var installedVersion) && installedVersion > version);
        });

        public Task InstallAsync() => Task.Run(() => _registryApi.SetValue(RegistryRootKeyName.LocalMachine,
            VersionKeyPath, VersionValueName, PackageVersions.KitVersion.ToString(), RegistryApiValueKind.String));
    }
}
