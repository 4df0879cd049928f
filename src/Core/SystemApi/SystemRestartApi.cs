/*
 * Restart logs the request, then uses the CIM helper to invoke the Reboot method on the
 * Win32_OperatingSystem instances returned by a WMI query.
 */
using Interfaces.Core.Cim;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    /// <summary>
    /// Restarts Windows through WMI.
    /// </summary>
    public class SystemRestartApi : ISystemRestartApi
    {
        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;

        public SystemRestartApi(ICimHelper cimHelper, ILogger logger)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        public void Restart()
        {
            _logger.Info("Restarting Windows.");
            _cimHelper.InvokeMethod("SELECT * FROM Win32_OperatingSystem", "Reboot");
        }
    }
}
