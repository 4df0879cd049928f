using System;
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
        private readonly Lazy<Task<IEnumerable<IDevice>>> _devices;

        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
            _logger = logger;
            _cimHelper = cimHelper;
            _devices = new Lazy<Task<IEnumerable<IDevice>>>(QueryDevices);
        }

        /// <summary>
        /// The devices are queried once per run: the log, the platform detection and every INF
        /// check share the list.
        /// </summary>
        public Task<IEnumerable<IDevice>> GetDevicesAsync() => _devices.Value;

        /// <summary>
        /// A device's IDs are its hardware IDs, then its compatible IDs, as Windows matches an INF
        /// against either; a list WMI leaves null counts as empty.
        /// </summary>
        private Task<IEnumerable<IDevice>> QueryDevices()
        {
            return Task.Run(() =>
            {
                IEnumerable<IDevice> devices = _cimHelper.Query("SELECT DeviceID, HardwareID, CompatibleID FROM Win32_PnPEntity")
                    .Select(p => new Device((string)p["DeviceID"],
                        ((string[])p["HardwareID"] ?? new string[0]).Concat((string[])p["CompatibleID"] ?? new string[0]).ToList()))
                    .ToList();
                _logger.Info($"Found {devices.Count()} PnP devices.");
                return devices;
            });
        }
    }
}
