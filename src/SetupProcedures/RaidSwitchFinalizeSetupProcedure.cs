/*
 * Completes a RAID setup that resumed after a safe-mode pass. It receives the safe-mode return
 * code and a temporary directory as properties set before RunSetup. It always removes the
 * scheduled setup entry and always disposes the directory in a finally block. A return code of
 * SUCCESS or SUCCESS_REBOOT_REQUIRED leads to ContinueInstallation, which removes legacy software
 * and runs the post-install steps without installing the base driver again; any other code ends
 * with DriverInstallFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public class RaidSwitchFinalizeSetupProcedure : IRaidSwitchFinalizeSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IRaidSwitch _raidSwitch;
        private readonly IInfRepository _infRepository;
        private readonly ILegacyUninstaller _legacyRstUninstaller;
        private readonly ILegacyUninstaller _legacyOptaneUninstaller;
        private readonly IDowngradeGuard _downgradeGuard;
        private readonly IBaseSetupProcedureMethods _baseMethods;

        public RaidSwitchFinalizeSetupProcedure(ILogger logger,
            IRaidSwitch raidSwitch,
            IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller,
            ILegacyUninstaller legacyOptaneUninstaller,
            IDowngradeGuard downgradeGuard,
            IBaseSetupProcedureMethods baseMethods)
        {
            _logger = logger;
            _raidSwitch = raidSwitch;
            _infRepository = infRepository;
            _legacyRstUninstaller = legacyRstUninstaller;
            _legacyOptaneUninstaller = legacyOptaneUninstaller;
            _downgradeGuard = downgradeGuard;
            _baseMethods = baseMethods;
        }

        public ISecureDirectory SafeModeTmpDirectory { get; set; }
        public WindowsError SafeModeReturnCode { get; set; }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            _logger.Info($"Platforms raid switch done. Result: {SafeModeReturnCode}.");
            _logger.Info("Cleaning scheduled setup app.");
            // Clean-up happens before the return code is checked, so a failed safe-mode pass also
            // leaves nothing scheduled.
            _raidSwitch.CleanUpScheduledSetup();

            try
            {
                // SUCCESS_REBOOT_REQUIRED is treated like SUCCESS; it does not by itself set
                // needReboot in the result.
                if (SafeModeReturnCode == WindowsError.SUCCESS ||
                    SafeModeReturnCode == WindowsError.SUCCESS_REBOOT_REQUIRED)
                {
                    return await ContinueInstallation(progress);
                }

                _logger.Error($"Installation after safe mode returned with error {SafeModeReturnCode}");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.DriverInstaller_DriverInstallFailed);
            }
            finally
            {
                // The null-conditional call allows the property to be left unset. Disposal also
                // runs when ContinueInstallation throws.
                SafeModeTmpDirectory?.Dispose();
            }
        }

        private async Task<ISetupResult> ContinueInstallation(IProgress<int> progress)
        {
            var errors = new List<InternalErrorCode>();
            var raidInfDocument = _infRepository.RaidInfDocument;

            _logger.Info("Removing legacy software.");
            var legacyUninstallResult = await TryUninstallLegacySoftware();
            errors.AddRange(legacyUninstallResult.Errors);
            var needReboot = legacyUninstallResult.NeedReboot;

            _logger.Info("Installing downgrade guard.");
            // Downgrade guard installation has no Try wrapper, so an exception here propagates out
            // of RunSetup after the temporary directory is disposed.
            await _downgradeGuard.InstallAsync();

            _logger.Info("Setting Mup Compoenent Registry.");
            var mupComponentResult = await _baseMethods.TrySetMupComponentRegistry();
            errors.AddRange(mupComponentResult.Errors);
            needReboot |= mupComponentResult.NeedReboot;

            _logger.Info("Injecting driver to recovery partition.");
            // The whole progress reporter goes to injection, which is the only step here that
            // reports progress.
            var injectionResult = await _baseMethods.TryInjectDriver(raidInfDocument, progress);
            errors.AddRange(injectionResult.Errors);
            needReboot |= injectionResult.NeedReboot;

            _logger.Info("Setting system on battery register.");
            var isOnBatteryResult = await _baseMethods.TrySetSystemOnBatteryRegistry(raidInfDocument);
            errors.AddRange(isOnBatteryResult.Errors);
            needReboot |= isOnBatteryResult.NeedReboot;
            // Also unwrapped: a failed version write throws instead of adding an error code, even
            // though the earlier steps succeeded.
            await _baseMethods.SetInstalledVersionRegistry();
            return new SetupResult(isSuccessful: true, needReboot: needReboot, errors: errors.ToArray());
        }

        private async Task UninstallLegacySoftware()
        {
            // The second cleanup runs only if the first completes without throwing.
            await _legacyRstUninstaller.CleanAll();
            await _legacyOptaneUninstaller.CleanAll();
        }

        /// <summary>
        /// A failure in either uninstaller produces the same LegacySoftwareUninstallFailed code,
        /// and success never requests a reboot.
        /// </summary>
        private async Task<ISetupResult> TryUninstallLegacySoftware()
        {
            try
            {
                await UninstallLegacySoftware();
                return new SetupResult(isSuccessful: true, needReboot: false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Uninstalling legacy sorftware failed.");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_LegacySoftwareUninstallFailed);
            }
        }
    }
}
