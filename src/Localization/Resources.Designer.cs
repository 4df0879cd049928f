namespace Localization.Languages
{
    /// <summary>
    /// Strongly typed access to Resources.resx. Public, because ErrorCodesHandler reflects its
    /// public static properties.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Localization.Languages.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string ERROR_FATAL_GENERIC => ResourceManager.GetString("ERROR_FATAL_GENERIC", resourceCulture);
        public static string APP_FAILED_CAPTION => ResourceManager.GetString("APP_FAILED_CAPTION", resourceCulture);
        public static string ERROR_GENERIC => ResourceManager.GetString("ERROR_GENERIC", resourceCulture);
        public static string ERROR_OS_NOT_SUPPORTED => ResourceManager.GetString("ERROR_OS_NOT_SUPPORTED", resourceCulture);
        public static string ERROR_DOWNGRADE_NOT_ALLOWED => ResourceManager.GetString("ERROR_DOWNGRADE_NOT_ALLOWED", resourceCulture);
        public static string ERROR_PLATFORM_NOT_SUPPORTED => ResourceManager.GetString("ERROR_PLATFORM_NOT_SUPPORTED", resourceCulture);
        public static string ERROR_WIZARD => ResourceManager.GetString("ERROR_WIZARD", resourceCulture);
        public static string ERROR_NO_ADDITIONAL_PACKAGE => ResourceManager.GetString("ERROR_NO_ADDITIONAL_PACKAGE", resourceCulture);
        public static string ERROR_COMMAND_LINE => ResourceManager.GetString("ERROR_COMMAND_LINE", resourceCulture);
        public static string ERROR_EULA_NOT_ACCEPTED => ResourceManager.GetString("ERROR_EULA_NOT_ACCEPTED", resourceCulture);
        public static string ERROR_INSTALLATION_FAILED => ResourceManager.GetString("ERROR_INSTALLATION_FAILED", resourceCulture);
        public static string ERROR_DRIVER_NOT_EXTRACTED => ResourceManager.GetString("ERROR_DRIVER_NOT_EXTRACTED", resourceCulture);
        public static string ERROR_RAID_SWITCH_FAILED => ResourceManager.GetString("ERROR_RAID_SWITCH_FAILED", resourceCulture);
        public static string ERROR_UNEXPECTED_SETUP_MODE => ResourceManager.GetString("ERROR_UNEXPECTED_SETUP_MODE", resourceCulture);
        public static string ERROR_UEFI_PRIVILEGE => ResourceManager.GetString("ERROR_UEFI_PRIVILEGE", resourceCulture);
        public static string ERROR_BOOT_MANAGER_FIRST => ResourceManager.GetString("ERROR_BOOT_MANAGER_FIRST", resourceCulture);
        public static string ERROR_BIOS_NOT_SUPPORTED => ResourceManager.GetString("ERROR_BIOS_NOT_SUPPORTED", resourceCulture);
        public static string ERROR_AHCI_CONTROLLER_NOT_FOUND => ResourceManager.GetString("ERROR_AHCI_CONTROLLER_NOT_FOUND", resourceCulture);
        public static string ERROR_DRIVER_INSTALL_FAILED => ResourceManager.GetString("ERROR_DRIVER_INSTALL_FAILED", resourceCulture);
        public static string WARNING_DRIVER_INJECTION => ResourceManager.GetString("WARNING_DRIVER_INJECTION", resourceCulture);
        public static string WARNING_PINNING_INSTALLATION => ResourceManager.GetString("WARNING_PINNING_INSTALLATION", resourceCulture);
        public static string WARNING_HSA_INSTALLATION => ResourceManager.GetString("WARNING_HSA_INSTALLATION", resourceCulture);
        public static string WARNING_LEGACY_UNINSTALL => ResourceManager.GetString("WARNING_LEGACY_UNINSTALL", resourceCulture);
    }
}
