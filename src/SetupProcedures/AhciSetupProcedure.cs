/*
 * Installs the AHCI driver inside the frame of BaseSetupProcedure. It installs the driver from the
 * AHCI INF, injects it into the recovery image, sets the battery and MUP registry values, and
 * records the kit version through the downgrade guard. Only a failed driver install ends the run.
 * The later Try* steps add their errors and OR their reboot flags, and the run goes on. The
 * downgrade guard's InstallAsync is awaited directly, so an exception from it leaves RunSetup.
 */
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
    /// <summary>
    /// The VMD steps on the AHCI INF. The factory never asks it for pinning, so it has no pinning
    /// step.
    /// </summary>
    public class AhciSetupProcedure : BaseSetupProcedure
    {
        private readonly IDowngradeGuard _downgradeGuard;

        public AhciSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller, ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods, IDowngradeGuard downgradeGuard)
            : base(logger, infRepository, legacyRstUninstaller, legacyOptaneUninstaller, baseMethods)
        {
            _downgradeGuard = downgradeGuard;
            _downgradeGuard.ThrowOnNull(nameof(downgradeGuard));
        }

        /// <summary>
        /// Progress ranges as VMD: install 0 to 10, inject 10 to 95.
        /// </summary>
        protected override async Task<ISetupResult> RunSetupCore(ICumulatedProgress progress)
        {
            var errors = new List<InternalErrorCode>();
            var infDoc = _infRepository.AhciInfDocument;

            var result = await _baseMethods.TryInstallDriver(infDoc, progress.Get(0, 10), forceOnDevice: true, checkDeviceExist: true);
            if (!result.IsSuccessful)
            {
                // The failed install result goes back unchanged, so the base RunSetup returns it
                // as well and skips HSA and the installed-version write.
                return result;
            }
            var needReboot = result.NeedReboot;

            result = await _baseMethods.TryInjectDriver(infDoc, progress.Get(10, 95));
            errors.AddRange(result.Errors);
            needReboot |= result.NeedReboot;

            result = await _baseMethods.TrySetSystemOnBatteryRegistry(infDoc);
            errors.AddRange(result.Errors);
            needReboot |= result.NeedReboot;

            // This call is awaited without a Try wrapper, so any exception it throws passes out of
            // RunSetupCore instead of becoming an error code.
            await _downgradeGuard.InstallAsync();

            result = await _baseMethods.TrySetMupComponentRegistry();
            errors.AddRange(result.Errors);
            needReboot |= result.NeedReboot;

            // Reporting 100 covers the range from 95 to 100, because the registry and guard steps
            // report no progress.
            progress.Report(100);
            return new SetupResult(true, needReboot, errors.ToArray());
        }
    }
}
