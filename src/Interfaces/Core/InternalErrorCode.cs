/*
 * Codes for the failures that setup reports, grouped by the high hex digit of the value: 0x1 for
 * setup, 0x2 for setup-procedure steps, 0x3 for the UEFI manager, 0x4 for the RAID switch and 0x5
 * for the driver installer. The attributes on each member decide whether it is fatal and which
 * texts or templates describe it.
 */
namespace Interfaces.Core
{
    /// <summary>
    /// Internal error codes. A code without [Warning] is fatal; [ResourceKey] names the
    /// Localization.Languages.Resources text shown for it.
    /// </summary>
    public enum InternalErrorCode
    {
        /// <summary>
        /// Unknown sits outside the area groups, at 0x0001, and uses the generic error text.
        /// </summary>
        [ResourceKey("ERROR_GENERIC")]
        Unknown = 0x0001,

        [ResourceKey("ERROR_OS_NOT_SUPPORTED")]
        Setup_OsNotSupported = 0x1001,
        [ResourceKey("ERROR_DOWNGRADE_NOT_ALLOWED")]
        Setup_DowngradeNotAllowed = 0x1002,
        [ResourceKey("ERROR_PLATFORM_NOT_SUPPORTED")]
        Setup_PlatformNotSupported = 0x1003,
        [ResourceKey("ERROR_WIZARD")]
        Setup_WizardError = 0x1004,
        [ResourceKey("ERROR_NO_ADDITIONAL_PACKAGE")]
        Setup_NoAdditionalPackage = 0x1005,
        [ResourceKey("ERROR_COMMAND_LINE")]
        Setup_CommandLineParserError = 0x1006,
        [ResourceKey("ERROR_EULA_NOT_ACCEPTED")]
        Setup_Eula_Not_Accepted = 0x1007,
        [ResourceKey("ERROR_INSTALLATION_FAILED")]
        Setup_InstallationFailed = 0x1008,
        [ResourceKey("ERROR_DRIVER_NOT_EXTRACTED")]
        Setup_DriverNotExtracted = 0x1009,
        [ResourceKey("ERROR_RAID_SWITCH_FAILED")]
        Setup_RaidSwitchFailed = 0x100A,

        [ResourceKey("ERROR_UNEXPECTED_SETUP_MODE")]
        SetupProcedure_UnexpectedSetupMode = 0x2001,
        /// <summary>
        /// This warning and the next one carry no key for either attribute, so HasUserMessage is
        /// false for them and no resource text names them.
        /// </summary>
        [Warning]
        SetupProcedure_SystemBatteryRegistrySettingFailed = 0x2002,
        [Warning]
        SetupProcedure_MupComponentRegistrySettingFailed = 0x2003,
        /// <summary>
        /// Here the Warning key and the ResourceKey are the same string, so one name has to serve
        /// both as a DataTemplate key and as a Resources property.
        /// </summary>
        [Warning("WARNING_DRIVER_INJECTION")]
        [ResourceKey("WARNING_DRIVER_INJECTION")]
        SetupProcedure_DriverInjectionFailed = 0x2004,
        [Warning("WARNING_PINNING_INSTALLATION")]
        [ResourceKey("WARNING_PINNING_INSTALLATION")]
        SetupProcedure_PinningInstallationFailed = 0x2005,
        [Warning("WARNING_HSA_INSTALLATION")]
        [ResourceKey("WARNING_HSA_INSTALLATION")]
        SetupProcedure_HsaInstallationFailed = 0x2006,
        [Warning("WARNING_LEGACY_UNINSTALL")]
        [ResourceKey("WARNING_LEGACY_UNINSTALL")]
        SetupProcedure_LegacySoftwareUninstallFailed = 0x2007,

        [ResourceKey("ERROR_UEFI_PRIVILEGE")]
        UefiManager_SetPrivilegeFailed = 0x3001,

        [ResourceKey("ERROR_BOOT_MANAGER_FIRST")]
        RaidSwitch_SettingWindowsBootManagerFirstFailed = 0x4001,
        [ResourceKey("ERROR_BIOS_NOT_SUPPORTED")]
        RaidSwitch_BiosNotSupported = 0x4002,
        [ResourceKey("ERROR_AHCI_CONTROLLER_NOT_FOUND")]
        RaidSwitch_AhciControllerNotFound = 0x4003,

        /// <summary>
        /// Each ResourceKey string has to match a public static property of Resources exactly;
        /// every key used in this enum appears there.
        /// </summary>
        [ResourceKey("ERROR_DRIVER_INSTALL_FAILED")]
        DriverInstaller_DriverInstallFailed = 0x5001,
    }
}
