/*
 * Runs a component install in a fixed order. First the two legacy uninstallers run, then the
 * subclass's RunSetupCore with a CumulatedProgress over the caller's progress, then the HSA
 * component and extension when asked, and last the installed-version write. The results of the
 * steps are merged: their errors gather in one list and their reboot flags are OR-ed, so a single
 * step that needs a reboot makes the whole run need one. A failed legacy cleanup only adds a
 * warning code and the run continues.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Interfaces.Core.LegacyUninstaller;
using Interfaces.Logging;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// Common frame of the component-install procedures: legacy cleanup, the procedure's own steps,
    /// then HSA and the installed version.
    /// </summary>
    public abstract class BaseSetupProcedure : IBaseSetupProcedure
    {
        protected readonly ILogger _logger;
        protected readonly IInfRepository _infRepository;
        protected readonly IBaseSetupProcedureMethods _baseMethods;
        private readonly ILegacyUninstaller _legacyRstUninstaller;
        private readonly ILegacyUninstaller _legacyOptaneUninstaller;

        protected BaseSetupProcedure(ILogger logger, IInfRepository infRepository,
            ILegacyUninstaller legacyRstUninstaller, ILegacyUninstaller legacyOptaneUninstaller,
            IBaseSetupProcedureMethods baseMethods)
        {
            _logger = logger;
            _infRepository = infRepository;
            _baseMethods = baseMethods;
            _legacyRstUninstaller = legacyRstUninstaller;
            _legacyOptaneUninstaller = legacyOptaneUninstaller;
        }

        public bool WillInstallHsa { get; set; }
        public bool WillInstallPinning { get; set; }

        /// <summary>
        /// A failed RunSetupCore result is returned as it is; otherwise the errors of every step are
        /// gathered and the reboot flags combined.
        /// </summary>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            // A single CumulatedProgress wraps the caller's progress, so RunSetupCore and the HSA
            // steps each report into their own range of the whole.
            var cumulatedProgress = new CumulatedProgress(progress);
            var errors = new List<InternalErrorCode>();

            _logger.Info("Removing legacy software.");
            // TryUninstallLegacySoftware catches its own exceptions. Its IsSuccessful is not
            // checked, so a failed cleanup only adds its warning code.
            var legacyUninstallResult = await TryUninstallLegacySoftware();
            errors.AddRange(legacyUninstallResult.Errors);
            var needReboot = legacyUninstallResult.NeedReboot;

            var coreResult = await RunSetupCore(cumulatedProgress);
            if (!coreResult.IsSuccessful)
            {
                // The core result is returned unchanged, so the legacy cleanup's errors and reboot
                // flag are dropped, and neither HSA nor the installed-version write runs.
                return coreResult;
            }
            errors.AddRange(coreResult.Errors);
            needReboot |= coreResult.NeedReboot;

            // This flag defaults to false, so the HSA steps are skipped unless the caller sets it
            // before RunSetup.
            if (WillInstallHsa)
            {
                // The procedure's own steps have filled the bar; HSA keeps it full.
                var hsaComponentResult = await _baseMethods.TryInstallHsaComponent(_infRepository.HsaComponentInfDocument, cumulatedProgress.Get(100, 100));
                errors.AddRange(hsaComponentResult.Errors);
                needReboot |= hsaComponentResult.NeedReboot;

                // The extension step runs even when the component step failed, because only the
                // errors and reboot flag of each result are read.
                var hsaExtensionResult = await _baseMethods.TryInstallHsaExtension(_infRepository.HsaExtensionInfDocument, cumulatedProgress.Get(100, 100));
                errors.AddRange(hsaExtensionResult.Errors);
                needReboot |= hsaExtensionResult.NeedReboot;
            }

            // This write is reached only after a successful core run and after HSA; an exception
            // from it leaves RunSetup.
            await _baseMethods.SetInstalledVersionRegistry();
            return new SetupResult(isSuccessful: true, needReboot: needReboot, errors: errors.ToArray());
        }

        protected abstract Task<ISetupResult> RunSetupCore(ICumulatedProgress progress);

        /// <summary>
        /// The RST cleanup runs before the Optane one, so an exception from the first skips the
        /// second. Any exception becomes a failed result with the legacy-uninstall warning code and
        /// no reboot.
        /// </summary>
        private async Task<ISetupResult> TryUninstallLegacySoftware()
        {
            try
            {
                await _legacyRstUninstaller.CleanAll();
                await _legacyOptaneUninstaller.CleanAll();
                // CleanAll returns no reboot information, so a successful cleanup never asks for a
                // reboot.
                return new SetupResult(isSuccessful: true, needReboot: false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Uninstalling legacy software failed.");
                return new SetupResult(isSuccessful: false, needReboot: false,
                    errors: InternalErrorCode.SetupProcedure_LegacySoftwareUninstallFailed);
            }
        }
    }
}
