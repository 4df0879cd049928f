using System;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.Logging;

namespace Core.RaidSwitch
{
    public class RaidSwitch : IRaidSwitch
    {
        public RaidSwitch(ILogger logger, IUefiManager uefiManager, IFileSystem fileSystem)
        {
        }

        public bool IsUefiBasedSystem => throw new NotImplementedException("issue 7");
        public bool IsRstConfigVariablePresent => throw new NotImplementedException("issue 7");
        public bool IsWindowsManagerAtFirstBoot => throw new NotImplementedException("issue 7");

        public bool SetWindowsBootManagerAtBoot0() => throw new NotImplementedException("issue 7");
        public void SetBootMode(BootMode mode) => throw new NotImplementedException("issue 7");
        public void SetUpSafeModeInstaller(string securePath, string launcherPath) => throw new NotImplementedException("issue 7");
        public void CleanUpScheduledSafeModeInstaller() => throw new NotImplementedException("issue 7");
        public void SwitchModeToRaid() => throw new NotImplementedException("issue 7");
        public void CleanUpSwitchToRaidRequest() => throw new NotImplementedException("issue 7");
        public void CleanUpScheduledSetup() => throw new NotImplementedException("issue 7");
    }
}
