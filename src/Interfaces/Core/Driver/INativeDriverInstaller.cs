namespace Interfaces.Core.Driver
{
    /// <summary>
    /// The driver install calls of newdev.dll; each returns the Win32 error code, 0 on success.
    /// </summary>
    public interface INativeDriverInstaller
    {
        /// <summary>
        /// Installs the INF on the present devices with this hardware ID, even over a better match.
        /// </summary>
        int UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, out bool needReboot);

        /// <summary>
        /// Stages the INF and installs it on the devices it suits.
        /// </summary>
        int DiInstallDriver(string infPath, out bool needReboot);
    }
}
