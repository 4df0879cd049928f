/*
 * Installs the RAID driver and then runs the follow-up steps in a fixed order: recovery injection,
 * battery registry flag, UEFI port remapping, downgrade guard, MUP registry and optional pinning.
 * The base driver is the only step whose failure ends the run with its own result. The remaining
 * Try steps add their error codes to a list while the result stays successful. Progress is split
 * into sub-ranges: 0–10 for the driver, 10–95 for injection and 95–100 for pinning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Core.Uefi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    public class RaidSetupProcedure : BaseSetupProcedure
    {
        private readonly IDowngradeGuard _downgradeGuard;
        private readonly IUefiManager _uefiManager;

        public RaidSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller,
            ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods, IDowngradeGuard downgradeGuard, IUefiManager uefiManager) 
            : base(logger, infRepository, legacyRstUninstaller, legacyOptaneUninstaller, baseMethods)
        {
            _downgradeGuard = downgradeGuard;
            _uefiManager = uefiManager;
            downgradeGuard.ThrowOnNull(nameof(downgradeGuard));
            _uefiManager.ThrowOnNull(nameof(_uefiManager));
        }

        protected override async Task<ISetupResult> RunSetupCore(ICumulatedProgress progress)
        {
            var errors = new List<InternalErrorCode>();
            var raidInfDocument = _infRepository.RaidInfDocument;
            var baseDriverResult = await _baseMethods.TryInstallDriver(raidInfDocument, progress.Get(0, 10), forceOnDevice: true, checkDeviceExist: true);
            if (!baseDriverResult.IsSuccessful)
            {
                // Returning the base driver's own result passes its error code on unchanged and
                // skips every later step.
                return baseDriverResult;
            }
            var needReboot = baseDriverResult.NeedReboot;

            var injectionResult = await _baseMethods.TryInjectDriver(raidInfDocument, progress.Get(10, 95));
            errors.AddRange(injectionResult.Errors);
            needReboot |= injectionResult.NeedReboot;

            var systemOnBatteryResult = await _baseMethods.TrySetSystemOnBatteryRegistry(raidInfDocument);
            errors.AddRange(systemOnBatteryResult.Errors);
            needReboot |= systemOnBatteryResult.NeedReboot;

            // Neither remapping nor the downgrade guard has a Try wrapper, so an exception from
            // either ends the whole procedure.
            EnableRemapping();
            await _downgradeGuard.InstallAsync();

            var mupComponentResult = await _baseMethods.TrySetMupComponentRegistry();
            errors.AddRange(mupComponentResult.Errors);
            needReboot |= mupComponentResult.NeedReboot;

            if (WillInstallHsa && WillInstallPinning)
            {
                var pinningResult = await _baseMethods.TryInstallPinningComponent(_infRepository.PinningComponentInfDocument, progress.Get(95, 100));
                errors.AddRange(pinningResult.Errors);
                needReboot |= pinningResult.NeedReboot;
            }

            // Forces completion to 100 even when pinning was skipped and its 95–100 range was
            // never reported.
            progress.Report(100);
            return new SetupResult(isSuccessful: true, needReboot: needReboot, errors: errors.ToArray());
        }

        private void EnableRemapping()
        {
            // The || short-circuit means the RST variable is only queried on UEFI systems. Both
            // cases share one warning and end without an error.
            if (!_uefiManager.CheckIfUefiBasedSystem() || !_uefiManager.CheckIfRstConfigVariablePresent())
            {
                _logger.Warn("Could not enable port remapping because EFI RST variable is not present.");
                return;
            }

            // RstConfig is read, changed and assigned back through the setter, which is what
            // stores the RemapEnable change.
            var rstConfig = _uefiManager.RstConfig;
            rstConfig.RemapEnable = true;
            _uefiManager.RstConfig = rstConfig;
            _logger.Info("Enabling port remapping successful");
        }
    }
}
