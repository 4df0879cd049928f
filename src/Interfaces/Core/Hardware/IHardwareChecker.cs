/*
 * Gives the present PnP devices, each with its hardware and compatible IDs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.Hardware
{
    public interface IHardwareChecker
    {
        Task<IEnumerable<IDevice>> GetDevicesAsync();
    }
}
