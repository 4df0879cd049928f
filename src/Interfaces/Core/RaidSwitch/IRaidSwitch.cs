namespace Interfaces.Core.RaidSwitch
{
    public interface IRaidSwitch
    {
        bool IsUefiBasedSystem { get; }
        bool IsRstConfigVariablePresent { get; }
        bool IsWindowsManagerAtFirstBoot { get; }

        bool SetWindowsBootManagerAtBoot0();
        void SetBootMode(BootMode mode);
        void SetUpSafeModeInstaller(string securePath, string launcherPath);
        void CleanUpScheduledSafeModeInstaller();
        void SwitchModeToRaid();
        void CleanUpSwitchToRaidRequest();

        /// <summary>
        /// Removes what was scheduled to start setup again after the switch.
        /// </summary>
        void CleanUpScheduledSetup();
    }
}
