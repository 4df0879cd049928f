/*
 * Flags for platform, VMD, AHCI and RAID support, and the call that detects them.
 */
namespace Interfaces.Core.Platform
{
    public interface IPlatformConfiguration
    {
        bool IsPlatformSupported { get; }
        bool IsVmdSupported { get; }
        bool IsAhciSupported { get; }
        bool IsRaidSupported { get; }

        void DetectPlatformConfiguration();
    }
}
