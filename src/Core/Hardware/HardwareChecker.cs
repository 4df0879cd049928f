using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interfaces.Core.Cim;
using Interfaces.Core.Hardware;
using Interfaces.Logging;

namespace Core.Hardware
{
    /// <summary>
    /// Lists the present PnP devices through WMI.
    /// </summary>
    public class HardwareChecker : IHardwareChecker
    {
        private readonly ILogger _logger;
        private readonly ICimHelper _cimHelper;

        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
            _logger = logger;
            _cimHelper = cimHelper;
        }

        /// <summary>
        /// A device without hardware IDs gets an empty list.
        /// </summary>
        public Task<IEnumerable<IDevice>> GetDevicesAsync()
        {
            return Task.Run(() =>
            {
                IEnumerable<IDevice> devices = _cimHelper.Query("SELECT DeviceID, HardwareID FROM Win32_PnPEntity")
                    .Select(p => new Device((string)p["DeviceID"], (string[])p["HardwareID"] ?? new string[0]))
                    .ToList();
                _logger.Info($"Found {devices.Count()} PnP devices.");
                return devices;
            });
        }
    }
}
