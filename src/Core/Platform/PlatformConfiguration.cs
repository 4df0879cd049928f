using System;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.RaidSwitch;

namespace Core.Platform
{
    public class PlatformConfiguration : IPlatformConfiguration
    {
        public PlatformConfiguration(IRaidSwitch raidSwitch, IInfRepository infRepository, IInfChecker infChecker, IHardwareChecker hardwareChecker)
        {
        }

        public bool IsPlatformSupported => throw new NotImplementedException("issue 5");
        public bool IsVmdSupported => throw new NotImplementedException("issue 5");
        public bool IsAhciSupported => throw new NotImplementedException("issue 5");
        public bool IsRaidSupported => throw new NotImplementedException("issue 5");

        public void DetectPlatformConfiguration() => throw new NotImplementedException("issue 5");
    }
}
