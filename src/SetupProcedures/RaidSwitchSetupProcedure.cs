/*
 * Schedules a switch of the storage controller to RAID mode, which completes in a Safe Mode boot
 * after a reboot. RunSetup first checks platform support and puts Windows Boot Manager first in
 * the boot order. It then creates a secure temporary directory, extracts the driver packages into
 * it, confirms that an AHCI controller is present and extracts the SMOI executables. Finally it
 * registers the Safe Mode installer, sets the next boot to Safe Mode and requests the RAID switch.
 * The HSA, pinning and launcher-path properties are set before RunSetup and control what is
 * extracted and which launcher is registered.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.RaidSwitch;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Core;
using Core.EmbeddedResources;

namespace SetupRST.SetupProcedures
{
    public class RaidSwitchSetupProcedure : IRaidSwitchSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IInfRepository _infRepository;
        private readonly IDriverRepository _driverRepository;
        private readonly IRaidSwitch _raidSwitch;
        private readonly Func<ISecureDirectory> _secureDirectoryFactory;
        private readonly IInfChecker _infChecker;

        public RaidSwitchSetupProcedure(
            ILogger logger,
            IInfRepository infRepository,
            IInfChecker infChecker,
            IDriverRepository driverRepository,
            IRaidSwitch raidSwitch,
            Func<ISecureDirectory> secureDirectoryFactory)
        {
            _logger = logger;
            _raidSwitch = raidSwitch;
            _infRepository = infRepository;
            _driverRepository = driverRepository;
            _secureDirectoryFactory = secureDirectoryFactory;
            _infChecker = infChecker;
        }

        public bool WillInstallHsa { get; set; }

        public bool WillInstallPinning { get; set; }

        public string NativeLauncherPath { get; set; }

        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            _logger.Info("Switching platform to RAID mode...");
            // Both checks run before the temporary directory exists, so a failure here throws
            // straight out without passing through the revert in the catch blocks.
            AssertRaidSwitchSupport();
            SetWindowsManagerAtBoot();

            _logger.Info("Extracting resources...");

            ISecureDirectory tempDir = _secureDirectoryFactory();

            try
            {
                string relRaidDrvPath = await ExtractDriversToPath(tempDir);

                // The AHCI check runs after driver extraction, so a missing controller still goes
                // through the revert, which disposes the directory holding the extracted files.
                await AssertAhciControllerPresence();

                await ExtractSmoi(tempDir);

                RaidSafeModeInstallationAndSwitch(tempDir, relRaidDrvPath);
                
                // Success always reports a needed reboot; the temporary directory is not disposed
                // on this path, and its SecurePath is what was registered with the Safe Mode
                // installer.
                return new SetupResult(true, true);
            }
            catch (SetupException e)
            {
                RevertRaidSwitch(e, tempDir, _raidSwitch);
                // A SetupException already carries a specific error code and is rethrown
                // unchanged; any other exception is wrapped below with Setup_RaidSwitchFailed and
                // kept as the inner exception.
                throw;
            }
            catch (Exception e)
            {
                RevertRaidSwitch(e, tempDir, _raidSwitch);
                throw new SetupException(
                    InternalErrorCode.Setup_RaidSwitchFailed,
                    "Raid switch process throw exception",
                    e);
            }
        }

        private void SetWindowsManagerAtBoot()
        {
            // Acts only when Windows Boot Manager is not already first; a failed attempt to move
            // it aborts the setup with its own error code.
            if (!_raidSwitch.IsWindowsManagerAtFirstBoot)
            {
                _logger.Warn("Windows boot manager is not at boot 0 index as expected. Will try to change.");
                if (!_raidSwitch.SetWindowsBootManagerAtBoot0())
                {
                    throw new SetupException(
                        InternalErrorCode.RaidSwitch_SettingWindowsBootManagerFirstFailed,
                        "Setting Windows Boot Manager as first failed");
                }
                _logger.Info("Setting Windows Boot Manager to Boot 0 index has been successful");
            }
        }

        private void AssertRaidSwitchSupport()
        {
            // The system must be UEFI-based and the RstConfig variable must be present; if either
            // is missing, setup aborts with RaidSwitch_BiosNotSupported.
            if (!_raidSwitch.IsUefiBasedSystem
                || !_raidSwitch.IsRstConfigVariablePresent)
            {
                _logger.Error("RstConfig variable was not found.");
                throw new SetupException(InternalErrorCode.RaidSwitch_BiosNotSupported,
                    "Raid switch is not supported on this platform.");
            }
        }

        private async Task<string> ExtractDriversToPath(ISecureDirectory tempDir)
        {
            IInfDocument raidInfDocument = _infRepository.RaidInfDocument;
            IDriverBundle driverBundle = _driverRepository.LegacyDriver;
            IDriverBundle hsaBundle = _driverRepository.HsaExtension;
            IDriverBundle hsaCmpBundle = _driverRepository.HsaComponent;
            IDriverBundle pinningBundle = _driverRepository.PinningComponent;

            // The HSA extension and HSA component are extracted together only when HSA is wanted,
            // pinning only when pinning is wanted, and the legacy driver bundle always, all into
            // the same directory.
            if (WillInstallHsa)
            {
                await _driverRepository.ExtractDriverPackageAsync(hsaBundle, tempDir);
                await _driverRepository.ExtractDriverPackageAsync(hsaCmpBundle, tempDir);
            }

            if (WillInstallPinning)
            {
                await _driverRepository.ExtractDriverPackageAsync(pinningBundle, tempDir);
            }

            await _driverRepository.ExtractDriverPackageAsync(driverBundle, tempDir);

            _logger.Info("Extracted driver path: " + driverBundle.Path + ".");

            // The returned path is relative: the bundle name joined with the RAID INF name, so a
            // bundle "Drv" and an INF "raid.inf" give "Drv\raid.inf".
            return Path.Combine(driverBundle.Name, raidInfDocument.Name);
        }

        private async Task AssertAhciControllerPresence()
        {
            IInfDocument ahciInfDocument = _infRepository.AhciInfDocument;
            // Whether the AHCI INF can be installed is the test used for the presence of an AHCI
            // controller device.
            if (!await _infChecker.CanBeInstalledAsync(ahciInfDocument))
            {
                _logger.Error("Did not find AHCI controller device.");
                throw new SetupException(
                    InternalErrorCode.RaidSwitch_AhciControllerNotFound,
                    "AHCI device was not found");
            }
        }

        private async Task ExtractSmoi(ISecureDirectory secureTmpDir)
        {
            // Both executables are written directly into the secure directory root under fixed
            // file names.
            string smoiPath = Path.Combine(secureTmpDir.SecurePath, "smoi.exe");
            string smoiLauncherPath = Path.Combine(secureTmpDir.SecurePath, "smoiLauncher.exe");
            EmbeddedResourceExtractor extractor = new EmbeddedResourceExtractor(_logger);
            await extractor.ExtractToFileAsync(EmbeddedResource.Smoi, smoiPath);
            await extractor.ExtractToFileAsync(EmbeddedResource.SmoiLauncher, smoiLauncherPath);

            _logger.Info("SMOI path: " + smoiPath);
            _logger.Info("SMOI Launcher path: " + smoiLauncherPath);
        }

        private void RevertRaidSwitch(Exception ex, ISecureDirectory tempDir, IRaidSwitch raidSwitch)
        {
            // Every cleanup call is made even when the failure happened before anything was
            // scheduled: the directory is disposed, the installer and switch request are removed,
            // and the boot mode is set back to Normal.
            _logger.Error(ex, "Raid switch process throw exception");

            tempDir.Dispose();
            raidSwitch.CleanUpScheduledSafeModeInstaller();
            raidSwitch.CleanUpSwitchToRaidRequest();
            raidSwitch.SetBootMode(BootMode.Normal);
        }

        private void RaidSafeModeInstallationAndSwitch(ISecureDirectory dir, string relRaidDrvPath)
        {
            // A non-empty NativeLauncherPath takes precedence; otherwise the entry assembly's
            // CodeBase is used, which is a URI-form location rather than a plain file path.
            string launcherPath = string.IsNullOrEmpty(NativeLauncherPath)
                ? Assembly.GetEntryAssembly().CodeBase
                : NativeLauncherPath;
            // Installer registration, Safe Mode boot and the RAID switch request happen in that
            // order; RevertRaidSwitch undoes the same three.
            _raidSwitch.SetUpSafeModeInstaller(dir.SecurePath, launcherPath);
            _raidSwitch.SetBootMode(BootMode.Safe);
            _raidSwitch.SwitchModeToRaid();
            _logger.Info("Raid switch scheduler. Reboot required.");
        }
    }
}
