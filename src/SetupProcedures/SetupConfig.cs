/*
 * Holds the settings a caller fills in to choose and configure a setup procedure; the procedures
 * repository and the setup model read it.
 */
using Interfaces;
using Interfaces.Core;

namespace SetupRST.SetupProcedures
{
    public class SetupConfig : ISetupConfig
    {
        public SetupMode ConfiguredMode { get; set; }
        public bool IsUiInstallationScheduled { get; set; }
        public ISecureDirectory SafeModeTempDirectory { get; set; }
        public uint SafeModeReturnCode { get; set; }

        /// <summary>
        /// Defaults to true, so a config that never sets it is routed by ConfiguredMode rather than
        /// to the no-driver procedure.
        /// </summary>
        public bool IsBaseDriverInstallationScheduled { get; set; } = true;

        public string ExtractDriversRootPath { get; set; }
        public string NativeLauncherPath { get; set; }
    }
}
