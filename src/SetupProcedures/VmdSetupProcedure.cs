/*
 * Installs the VMD storage driver and its follow-up settings using shared base methods. Only a
 * failed driver install stops the run. Each later step adds its error codes to a list and ORs its
 * reboot flag into a single flag. The final result is always marked successful and carries the
 * collected errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    public class VmdSetupProcedure : BaseSetupProcedure
    {
        private readonly IDowngradeGuard _downgradeGuard;

        public VmdSetupProcedure(
            ILogger logger,
            IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller,
            ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods,
            IDowngradeGuard downgradeGuard)
            : base(logger, infRepository, legacyRstUninstaller, legacyOptaneUninstaller, baseMethods)
        {
            _downgradeGuard = downgradeGuard;
            _downgradeGuard.ThrowOnNull(nameof(downgradeGuard));
        }

        protected override async Task<ISetupResult> RunSetupCore(ICumulatedProgress progress)
        {
            bool needReboot = false;
            List<InternalErrorCode> errors = new List<InternalErrorCode>();
            IInfDocument infDoc = _infRepository.VmdInfDocument;

            // A failed install is returned as it is, so its own errors and reboot flag reach the
            // caller and none of the later steps run.
            ISetupResult result = await _baseMethods.TryInstallDriver(infDoc, progress.Get(0, 10), true, true);
            if (!result.IsSuccessful)
            {
                return result;
            }
            needReboot = result.NeedReboot || needReboot;
            
            // The bounds 0–10, 10–95 and 95–100 give each step a consecutive span of the progress,
            // with injection taking the largest span.
            result = await _baseMethods.TryInjectDriver(infDoc, progress.Get(10, 95));
            errors.AddRange(result.Errors);
            needReboot = result.NeedReboot || needReboot;
            
            result = await _baseMethods.TrySetSystemOnBatteryRegistry(infDoc);
            errors.AddRange(result.Errors);
            needReboot = result.NeedReboot || needReboot;

            // The downgrade guard is installed on every run that gets this far; it returns no
            // result, so it adds no error code or reboot flag.
            await _downgradeGuard.InstallAsync();

            result = await _baseMethods.TrySetMupComponentRegistry();
            errors.AddRange(result.Errors);
            needReboot = result.NeedReboot || needReboot;

            // Pinning needs both flags, so with HSA off the pinning flag alone does nothing, and
            // the last span is then covered only by Report(100).
            if (WillInstallHsa && WillInstallPinning)
            {
                result = await _baseMethods
                    .TryInstallPinningComponent(_infRepository.PinningComponentInfDocument, progress.Get(95, 100));
                errors.AddRange(result.Errors);
                needReboot = result.NeedReboot || needReboot;
            }

            progress.Report(100);
            return new SetupResult(true, needReboot, errors.ToArray());
        }
    }
}
