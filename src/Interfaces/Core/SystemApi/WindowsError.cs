namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// Process exit codes, with the Windows Installer values.
    /// </summary>
    public enum WindowsError
    {
        SUCCESS = 0,
        INSTALL_FAILURE = 1603,
        INSTALL_PLATFORM_UNSUPPORTED = 1633,
        INVALID_COMMAND_LINE = 1639,
        SUCCESS_REBOOT_REQUIRED = 3010
    }
}
