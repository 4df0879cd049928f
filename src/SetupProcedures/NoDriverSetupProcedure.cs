/*
 * Handles the option that skips the base storage driver. It installs only the pinning component,
 * and only when both the HSA and pinning installs are enabled by the base class. Errors from that
 * step are carried in the result, while the result itself always reports success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    public class NoDriverSetupProcedure : BaseSetupProcedure
    {
        public NoDriverSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller,
            ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods) 
            : base(logger, infRepository, legacyRstUninstaller, legacyOptaneUninstaller, baseMethods)
        {
        }

        protected override async Task<ISetupResult> RunSetupCore(ICumulatedProgress progress)
        {
            var needReboot = false;
            var errors = new List<InternalErrorCode>();
            _logger.Info("The /nodriver option is set. Skipping base driver installation.");

            // Pinning depends on HSA: with HSA disabled, pinning is skipped even when
            // WillInstallPinning is true.
            if (WillInstallHsa && WillInstallPinning)
            {
                var pinningResult = await _baseMethods.TryInstallPinningComponent(_infRepository.PinningComponentInfDocument, progress);
                errors.AddRange(pinningResult.Errors);
                needReboot |= pinningResult.NeedReboot;
            }

            // Success stays true even when the pinning step failed; the failure appears only as an
            // entry in errors.
            return new SetupResult(isSuccessful: true, needReboot: needReboot, errors: errors.ToArray());
        }
    }
}
