/*
 * Wraps two newdev.dll driver-install functions, turning their true/false result into 0 or the
 * thread's last Win32 error code.
 */
using System;
using System.Runtime.InteropServices;
using Interfaces.Core.Driver;

namespace Core.Driver
{
    /// <summary>
    /// P/Invoke of newdev.dll.
    /// </summary>
    public class NewdevLibWrapper : INativeDriverInstaller
    {
        /// <summary>
        /// Lets UpdateDriverForPlugAndPlayDevices install the INF on matching devices even when it
        /// is not a better match than the current driver.
        /// </summary>
        private const uint INSTALLFLAG_FORCE = 0x1;

        public int UpdateDriverForPlugAndPlayDevices(string hardwareId, string infPath, out bool needReboot)
        {
            return UpdateDriverForPlugAndPlayDevicesW(IntPtr.Zero, hardwareId, infPath, INSTALLFLAG_FORCE, out needReboot)
                ? 0 : Marshal.GetLastWin32Error();
        }

        public int DiInstallDriver(string infPath, out bool needReboot)
        {
            return DiInstallDriverW(IntPtr.Zero, infPath, 0, out needReboot) ? 0 : Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// SetLastError = true makes the runtime keep the native error, so
        /// Marshal.GetLastWin32Error reads this call's error.
        /// </summary>
        [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool UpdateDriverForPlugAndPlayDevicesW(IntPtr hwndParent, string hardwareId,
            string fullInfPath, uint installFlags, out bool bRebootRequired);

        [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DiInstallDriverW(IntPtr hwndParent, string infPath, uint flags, out bool needReboot);
    }
}
