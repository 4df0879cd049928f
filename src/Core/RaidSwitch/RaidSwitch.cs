using System;
using System.Diagnostics;
using System.Linq;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.Logging;
using Microsoft.Win32;

namespace Core.RaidSwitch
{
    /// <summary>
    /// Schedules the switch to RAID: boot order and the switch request in the firmware, safe boot
    /// through bcdedit, and the safe-mode installer through RunOnce.
    /// </summary>
    public class RaidSwitch : IRaidSwitch
    {
        private const string WindowsBootManager = "Windows Boot Manager";
        private const string RunOnceKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// The * prefix runs the entry in safe mode too.
        /// </summary>
        private const string SafeModeInstallerValue = "*SetupRST_SafeModeInstaller";

        /// <summary>
        /// The entry that the SMOI launcher writes to start setup again once the switch is done:
        /// "launcherPath" -raidSwitchResult returnCode "folder" -nativeLauncher "launcherPath".
        /// The ! prefix keeps it until that run succeeds, so setup removes it itself.
        /// </summary>
        private const string ScheduledSetupValue = "!SetupRST_RaidSwitchResult";

        private readonly ILogger _logger;
        private readonly IUefiManager _uefiManager;
        private readonly IFileSystem _fileSystem;

        public RaidSwitch(ILogger logger, IUefiManager uefiManager, IFileSystem fileSystem)
        {
            _logger = logger;
            _uefiManager = uefiManager;
            _fileSystem = fileSystem;
        }

        public bool IsUefiBasedSystem => _uefiManager.CheckIfUefiBasedSystem();
        public bool IsRstConfigVariablePresent => _uefiManager.CheckIfRstConfigVariablePresent();
        public bool IsWindowsManagerAtFirstBoot => _uefiManager.BootOrder.Take(1).Any(IsWindowsBootManager);

        /// <summary>
        /// Moves the Windows Boot Manager entry to the front of the boot order; false when there is
        /// none or the firmware refuses.
        /// </summary>
        public bool SetWindowsBootManagerAtBoot0()
        {
            try
            {
                var order = _uefiManager.BootOrder.ToList();
                var index = order.FindIndex(IsWindowsBootManager);
                if (index < 0)
                {
                    return false;
                }
                var entry = order[index];
                order.RemoveAt(index);
                order.Insert(0, entry);
                _uefiManager.BootOrder = order.ToArray();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Changing the boot order failed");
                return false;
            }
        }

        public void SetBootMode(BootMode mode)
        {
            var arguments = mode == BootMode.Safe ? "/set {current} safeboot minimal" : "/deletevalue {current} safeboot";
            using (var process = Process.Start(new ProcessStartInfo("bcdedit.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                _logger.Info($"bcdedit {arguments} returned {process.ExitCode}");
                // Normal is also the revert, run when safe boot may never have been set.
                if (process.ExitCode != 0 && mode == BootMode.Safe)
                {
                    throw new InvalidOperationException($"Setting safe boot failed: {process.ExitCode}");
                }
            }
        }

        /// <summary>
        /// The SMOI launcher gets setup's path and the folder; it runs the SMOI, then schedules
        /// setup again as ScheduledSetupValue.
        /// </summary>
        public void SetUpSafeModeInstaller(string securePath, string launcherPath)
        {
            var smoiLauncher = _fileSystem.Path.Combine(securePath, "smoiLauncher.exe");
            var command = $"\"{smoiLauncher}\" \"{launcherPath}\" \"{securePath}\"";
            _logger.Info($"Scheduling safe-mode installer: {command}");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RunOnceKeyPath, SafeModeInstallerValue, command);
        }

        public void CleanUpScheduledSafeModeInstaller() => DeleteRunOnceValue(SafeModeInstallerValue);

        public void SwitchModeToRaid() => SetSwitchToRaid(true);

        public void CleanUpSwitchToRaidRequest() => SetSwitchToRaid(false);

        public void CleanUpScheduledSetup() => DeleteRunOnceValue(ScheduledSetupValue);

        private bool IsWindowsBootManager(ushort entry) => _uefiManager.GetBootEntryDescription(entry) == WindowsBootManager;

        private void SetSwitchToRaid(bool value)
        {
            _logger.Info($"Setting switch-to-RAID request: {value}");
            var config = _uefiManager.RstConfig;
            config.SwitchToRaid = value;
            _uefiManager.RstConfig = config;
        }

        private void DeleteRunOnceValue(string name)
        {
            _logger.Info($"Removing RunOnce entry {name}");
            using (var key = Registry.LocalMachine.OpenSubKey(RunOnceKeyPath, true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
