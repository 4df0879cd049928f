/*
 * Runs the individual setup steps shared by the setup procedures: driver installation,
 * recovery-partition injection and several registry writes. Each step exists as a throwing method
 * and as a Try wrapper that logs any exception and turns it into an ISetupResult carrying an
 * InternalErrorCode, so callers can collect errors without try/catch. The installation wrappers
 * for the pinning and HSA components all reuse InstallDriver, differing only in the forceOnDevice
 * and checkDeviceExist flags. Registry steps run their work on the thread pool through Task.Run
 * and write through the injected IRegistryApi under the local-machine root.
 */
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    public class BaseSetupProcedureMethods : IBaseSetupProcedureMethods
    {
        protected readonly ILogger _logger;
        protected readonly IFileSystem _fileSystem;
        protected readonly IInfChecker _infChecker;
        protected readonly IDriverInstaller _driverInstaller;
        protected readonly IDriverInjector _driverInjector;
        protected readonly IRegistryApi _registryApi;

        public BaseSetupProcedureMethods(ILogger logger, IFileSystem fileSystem, IInfChecker infChecker,
            IDriverInstaller driverInstaller, IDriverInjector driverInjector, IRegistryApi registryApi)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _infChecker = infChecker;
            _driverInjector = driverInjector;
            _driverInstaller = driverInstaller;
            _registryApi = registryApi;
            // All six fields are assigned first and then each is passed to ThrowOnNull with its
            // own name, so a failing check names the exact missing dependency.
            _logger.ThrowOnNull(nameof(_logger));
            _fileSystem.ThrowOnNull(nameof(_fileSystem));
            _infChecker.ThrowOnNull(nameof(_infChecker));
            _driverInjector.ThrowOnNull(nameof(_driverInjector));
            _driverInstaller.ThrowOnNull(nameof(_driverInstaller));
            _registryApi.ThrowOnNull(nameof(_registryApi));
        }

        /// <summary>
        /// Gets its reboot flag from InstallDriver. A SetupException keeps its own
        /// InternalErrorCode in the result; any other exception maps to Setup_InstallationFailed.
        /// Unlike the other wrappers it logs at Error level, since the base driver is the step
        /// callers treat as fatal.
        /// </summary>
        public async Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress,
            bool forceOnDevice, bool checkDeviceExist)
        {
            try
            {
                var needReboot = await InstallDriver(infDocument, progress, forceOnDevice, checkDeviceExist);
                return new SetupResult(isSuccessful: true, needReboot: needReboot);
            }
            catch (Core.SetupException ex)
            {
                _logger.Error(ex, "Driver installation failed");
                return new SetupResult(isSuccessful: false, needReboot: false, errors: ex.InternalErrorCode);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Driver installation failed");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.Setup_InstallationFailed);
            }
        }

        /// <summary>
        /// When checkDeviceExist is false the installability check is skipped entirely. When it is
        /// true and CanBeInstalledAsync returns false, nothing is installed: progress jumps
        /// straight to 100 and false is returned, for example no reboot for a machine without a
        /// matching device. On the install path progress goes 10 then 100.
        /// </summary>
        public async Task<bool> InstallDriver(IInfDocument infDocument, IProgress<int> progress,
            bool forceOnDevice, bool checkDeviceExist)
        {
            var needReboot = false;
            if (!checkDeviceExist || await _infChecker.CanBeInstalledAsync(infDocument))
            {
                progress.Report(10);
                _logger.Info($"Starting driver installation: {infDocument.Name}");
                needReboot = await _driverInstaller.InstallDriverAsync(infDocument, forceOnDevice);
                _logger.Info($"Successful driver installation. Reboot needed: {needReboot}");
            }
            progress.Report(100);
            return needReboot;
        }

        /// <summary>
        /// Any failure is logged as a warning and reported with SystemBatteryRegistrySettingFailed;
        /// success never requests a reboot.
        /// </summary>
        public async Task<ISetupResult> TrySetSystemOnBatteryRegistry(IInfDocument infDocument)
        {
            try
            {
                await SetSystemOnBatteryRegistry(infDocument);
                return new SetupResult(isSuccessful: true, needReboot: false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Adding IsSystemOnBattery registry failed");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_SystemBatteryRegistrySettingFailed);
            }
        }

        /// <summary>
        /// Any failure while writing the MUP keys becomes a warning plus
        /// MupComponentRegistrySettingFailed; success never requests a reboot.
        /// </summary>
        public async Task<ISetupResult> TrySetMupComponentRegistry()
        {
            try
            {
                await SetMupComponentRegistry();
                return new SetupResult(isSuccessful: true, needReboot: false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Setting mup component registry failed");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_MupComponentRegistrySettingFailed);
            }
        }

        /// <summary>
        /// Both an exception thrown synchronously by InjectDriver and a faulted injection task are
        /// caught here, because the call is awaited inside the try.
        /// </summary>
        public async Task<ISetupResult> TryInjectDriver(IInfDocument infDocument, IProgress<int> injectionProgress)
        {
            try
            {
                await InjectDriver(infDocument, injectionProgress);
                return new SetupResult(isSuccessful: true, needReboot: false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Driver injection failed");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_DriverInjectionFailed);
            }
        }

        /// <summary>
        /// Always forces installation onto the device and never checks device presence first, so
        /// the installer runs even when no matching hardware is found.
        /// </summary>
        public async Task<ISetupResult> TryInstallPinningComponent(IInfDocument pinningComponentInfDocument,
            IProgress<int> progress)
        {
            try
            {
                var needReboot = await InstallDriver(pinningComponentInfDocument, progress,
                    forceOnDevice: true, checkDeviceExist: false);
                _logger.Info("Pinning component installed.");
                return new SetupResult(isSuccessful: true, needReboot: needReboot);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Exception while Pinning component installation.");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_PinningInstallationFailed);
            }
        }

        /// <summary>
        /// Installs without forcing onto a device and without a presence check. It shares
        /// HsaInstallationFailed with TryInstallHsaComponent, so the error code alone does not tell
        /// which of the two failed.
        /// </summary>
        public async Task<ISetupResult> TryInstallHsaExtension(IInfDocument hsaExtensionInfDoc, IProgress<int> progress)
        {
            try
            {
                var needReboot = await InstallDriver(hsaExtensionInfDoc, progress, forceOnDevice: false, checkDeviceExist: false);
                return new SetupResult(isSuccessful: true, needReboot: needReboot);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Exception while HSA extension installation.");
                return new SetupResult(isSuccessful: false, needReboot: false, errors: InternalErrorCode.SetupProcedure_HsaInstallationFailed);
            }
        }

        /// <summary>
        /// Same as TryInstallHsaExtension except forceOnDevice is true.
        /// </summary>
        public async Task<ISetupResult> TryInstallHsaComponent(IInfDocument hsaComponentInfDoc, IProgress<int> progress)
        {
            try
            {
                var needReboot = await InstallDriver(hsaComponentInfDoc, progress, forceOnDevice: true, checkDeviceExist: false);
                return new SetupResult(isSuccessful: true, needReboot: needReboot);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Exception while HSA component installation.");
                return new SetupResult(isSuccessful: false, needReboot: false, errors: InternalErrorCode.SetupProcedure_HsaInstallationFailed);
            }
        }

        public Task SetSystemOnBatteryRegistry(IInfDocument infDocument)
        {
            // The inf path is read on the calling thread before the work moves to the thread pool.
            var infPath = infDocument.Path;
            return Task.Run(() =>
            {
                // The service name is the inf file name without its extension, e.g. a path ending
                // in "disk.inf" gives "disk" and the key Services\disk\Parameters\Device.
                var driverName = _fileSystem.Path.GetFileNameWithoutExtension(infPath);
                driverName.ThrowOnNull(nameof(driverName));
                // The flag is true for every charge status except NoSystemBattery and Unknown, so
                // Low, Critical, Charging and the other states all count as a battery being
                // present.
                var isBattery = SystemInformation.PowerStatus.BatteryChargeStatus
                    is not BatteryChargeStatus.NoSystemBattery and not BatteryChargeStatus.Unknown;
                var servicePath = $"System\\CurrentControlSet\\Services\\{driverName}\\Parameters\\Device";
                _registryApi.SetValue(RegistryRootKeyName.LocalMachine,
                    servicePath, "IsSystemOnBattery", isBattery, RegistryApiValueKind.DWord);
            });
        }

        /// <summary>
        /// Returns the injector's task directly rather than awaiting it, so exceptions surface at
        /// the caller's await.
        /// </summary>
        public Task InjectDriver(IInfDocument infDocument, IProgress<int> injectionProgress)
        {
            _logger.Info("Starting driver injection to recovery partitions");
            return _driverInjector.InjectDriverToRecoveryPartitionsAsync(infDocument, injectionProgress);
        }

        public Task SetMupComponentRegistry()
        {
            // Writes the unnamed default value (name null) of two separate keys: one holds the kit
            // version string and the other a fixed display name.
            return Task.Run(() =>
            {
                const string driverVersionRegistryPath = @"SOFTWARE\Torritix\MUP\Intel\RstDriverVersion";
                const string driverNameRegistryPath = @"SOFTWARE\Torritix\MUP\Intel\RstDriverName";
                var version = PackageVersions.KitVersion.ToString();
                _registryApi.SetValue(RegistryRootKeyName.LocalMachine, driverVersionRegistryPath, null, version, RegistryApiValueKind.String);
                _registryApi.SetValue(RegistryRootKeyName.LocalMachine, driverNameRegistryPath, null, "Intel(R) RST Storage Drivers", RegistryApiValueKind.String);
            });
        }

        public Task SetInstalledVersionRegistry()
        {
            // Unlike the other registry steps this has no Try wrapper, so exceptions reach whoever
            // awaits it.
            return Task.Run(() =>
            {
                const string versionRegistryPath = @"SOFTWARE\Intel\IRST";
                var version = PackageVersions.KitVersion.ToString();
                _registryApi.SetValue(RegistryRootKeyName.LocalMachine, versionRegistryPath, "Version", version, RegistryApiValueKind.String);
            });
        }
    }
}
