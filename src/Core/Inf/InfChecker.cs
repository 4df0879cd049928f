/*
 * Tells whether an INF fits this machine by checking its hardware IDs against the present devices.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Logging;

namespace Core.Inf
{
    public class InfChecker : IInfChecker
    {
        private readonly ILogger _logger;
        private readonly IHardwareChecker _hardwareChecker;

        public InfChecker(ILogger logger, IHardwareChecker hardwareChecker)
        {
            _logger = logger;
            _hardwareChecker = hardwareChecker;
        }

        /// <summary>
        /// The INF's hardware IDs are compared with each device's hardware and compatible IDs, whole
        /// and case-insensitively.
        /// </summary>
        public async Task<bool> CanBeInstalledAsync(IInfDocument infDocument)
        {
            // HardwareChecker caches its device query, so repeated checks reuse one WMI result.
            var devices = await _hardwareChecker.GetDevicesAsync();
            // Matches whole strings, ignoring case: "PCI\VEN_AB&DEV_CD" matches
            // "pci\ven_ab&dev_cd" but not the shorter "PCI\VEN_AB". No devices, or no INF IDs,
            // gives false.
            var canBeInstalled = devices.Any(d => d.HardwareIds.Intersect(infDocument.HardwareIds, StringComparer.OrdinalIgnoreCase).Any());
            _logger.Info($"{infDocument.Name} matches a present device: {canBeInstalled}");
            return canBeInstalled;
        }
    }
}
