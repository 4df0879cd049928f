using System.Collections.Generic;

namespace Interfaces.Core.Hardware
{
    /// <summary>
    /// A present PnP device.
    /// </summary>
    public interface IDevice
    {
        string DeviceId { get; }
        /// <summary>
        /// The hardware IDs, then the compatible IDs: an INF matches the device through either.
        /// </summary>
        IEnumerable<string> HardwareIds { get; }
    }
}
