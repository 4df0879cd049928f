using System.Collections.Generic;

namespace Interfaces.Core.Hardware
{
    /// <summary>
    /// A present PnP device.
    /// </summary>
    public interface IDevice
    {
        string DeviceId { get; }
        IEnumerable<string> HardwareIds { get; }
    }
}
