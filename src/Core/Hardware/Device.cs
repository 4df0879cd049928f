using System.Collections.Generic;
using Interfaces.Core.Hardware;

namespace Core.Hardware
{
    /// <summary>
    /// A present PnP device as WMI reports it; HardwareIds holds its hardware IDs, then its
    /// compatible IDs.
    /// </summary>
    public class Device : IDevice
    {
        public Device(string deviceId, IEnumerable<string> hardwareIds)
        {
            DeviceId = deviceId;
            HardwareIds = hardwareIds;
        }

        public string DeviceId { get; }
        public IEnumerable<string> HardwareIds { get; }

        public override string ToString() => $"{DeviceId} [{string.Join(", ", HardwareIds)}]";
    }
}
