/*
 * Drives one setup run. It decides whether the package version may be installed, resolves a
 * Default mode to a concrete one from platform capabilities, gets the matching procedure from the
 * factory and runs it. Progress from the procedure reaches listeners through a Progress<int> whose
 * handler re-raises ProgressChanged. RunSetup disposes the setup data directory when the procedure
 * both succeeds and throws.
 */
using System;
using System.Threading.Tasks;
using Interfaces;
using Interfaces.Core;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.Platform;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Core;

namespace SetupRST.SetupProcedures
{
    public class SetupModel : ISetupModel
    {
        private readonly IFactory<ISetupProcedure, ISetupConfig> _proceduresRepository;
        private readonly ILogger _logger;
        private readonly IRebootPendingApi _rebootPendingApi;
        private readonly IDowngradeGuard _downgradeGuard;
        private readonly IPlatformConfiguration _platformSupport;
        private readonly ISecureDirectory _setupDataDirectory;

        public SetupModel(ILogger logger,
            ISecureDirectory setupDataDirectory,
            IFactory<ISetupProcedure, ISetupConfig> proceduresRepository,
            IRebootPendingApi rebootPendingApi,
            IDowngradeGuard downgradeGuard,
            IPlatformConfiguration platformSupport)
        {
            _proceduresRepository = proceduresRepository;
            _logger = logger;
            _rebootPendingApi = rebootPendingApi;
            _downgradeGuard = downgradeGuard;
            _platformSupport = platformSupport;
            _setupDataDirectory = setupDataDirectory;
        }

        public event EventHandler<int> ProgressChanged;

        public async Task<bool> IsMinimalVersionConditionMet(ISetupConfig config)
        {
            // Only the component-installing modes and Default ask the downgrade guard about the
            // kit version; RaidSwitch, RaidSwitchResult, Help and ExtractDrivers always pass, and
            // any other value fails.
            switch (config.ConfiguredMode)
            {
                case SetupMode.Help:
                case SetupMode.RaidSwitchResult:
                case SetupMode.ExtractDrivers:
                    return true;

                case SetupMode.RaidSwitch:
                    return true;

                case SetupMode.RaidComponents:
                case SetupMode.AhciComponents:
                case SetupMode.VmdComponents:
                case SetupMode.Default:
                    return await _downgradeGuard.IsAllowedAsync(PackageVersions.KitVersion);

                default:
                    return false;
            }
        }

        public async Task<ISetupResult> RunSetup(ISetupConfig config)
        {
            // Default has to be replaced before Create, which throws for it; the resolved mode is
            // written back into the caller's config object.
            if (config.ConfiguredMode == SetupMode.Default)
            {
                _logger.Info("Configured setup mode is set to default. Detecting current mode.");
                config.ConfiguredMode = DetectSetupMode();
            }
            _logger.Info($"Detected mode: {config.ConfiguredMode}");

            ISetupProcedure procedure = _proceduresRepository.Create(config);

            // Progress<int> raises ProgressChanged through the synchronization context it captures
            // when constructed, which here is the context of the thread calling RunSetup.
            Progress<int> progress = new Progress<int>();
            progress.ProgressChanged += OnProgressChanged;

            // If the procedure throws, the progress handler is detached and the setup data
            // directory disposed before the exception goes on.
            ISetupResult result;
            try
            {
                result = await procedure.RunSetup(progress);
            }
            catch
            {
                progress.ProgressChanged -= OnProgressChanged;
                _setupDataDirectory.Dispose();
                throw;
            }
            // Only a reboot request is recorded here; IsSuccessful and Errors are passed through
            // to the caller unchanged.
            if (result.NeedReboot)
            {
                _rebootPendingApi.IsRebootPending = true;
            }

            progress.ProgressChanged -= OnProgressChanged;
            // The final 100 is sent straight to listeners after unsubscribing, so they see
            // completion even if the procedure never reported 100.
            OnProgressChanged(this, 100);
            _setupDataDirectory.Dispose();
            return result;
        }

        private SetupMode DetectSetupMode()
        {
            // Checked in the order VMD, AHCI, RAID, so a platform that supports both VMD and RAID
            // gets VmdComponents.
            if (_platformSupport.IsVmdSupported)
            {
                return SetupMode.VmdComponents;
            }

            if (_platformSupport.IsAhciSupported)
            {
                return SetupMode.AhciComponents;
            }

            if (_platformSupport.IsRaidSupported)
            {
                return SetupMode.RaidComponents;
            }

            throw new SetupException(
                InternalErrorCode.Setup_PlatformNotSupported,
                "Supported controller not found when default installation requested.");
        }

        private void OnProgressChanged(object sender, int e)
        {
            // The sender is replaced by the model, so listeners never receive the Progress object
            // itself.
            ProgressChanged?.Invoke(this, e);
        }
    }
}
