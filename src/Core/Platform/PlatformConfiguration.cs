using System.Threading.Tasks;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.RaidSwitch;

namespace Core.Platform
{
    /// <summary>
    /// A controller mode is supported when its INF matches a present device.
    /// </summary>
    public class PlatformConfiguration : IPlatformConfiguration
    {
        private readonly IInfRepository _infRepository;
        private readonly IInfChecker _infChecker;

        public PlatformConfiguration(IRaidSwitch raidSwitch, IInfRepository infRepository, IInfChecker infChecker, IHardwareChecker hardwareChecker)
        {
            _infRepository = infRepository;
            _infChecker = infChecker;
        }

        public bool IsPlatformSupported => IsVmdSupported || IsAhciSupported || IsRaidSupported;
        public bool IsVmdSupported { get; private set; }
        public bool IsAhciSupported { get; private set; }
        public bool IsRaidSupported { get; private set; }

        public void DetectPlatformConfiguration()
        {
            IsVmdSupported = Matches(_infRepository.VmdInfDocument);
            IsAhciSupported = Matches(_infRepository.AhciInfDocument);
            IsRaidSupported = Matches(_infRepository.RaidInfDocument);
        }

        /// <summary>
        /// Runs off the caller's thread, so blocking the UI thread cannot deadlock the check.
        /// </summary>
        private bool Matches(IInfDocument infDocument)
        {
            return Task.Run(() => _infChecker.CanBeInstalledAsync(infDocument)).GetAwaiter().GetResult();
        }
    }
}
