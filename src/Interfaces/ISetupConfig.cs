/*
 * Settings of one run: the mode, what is scheduled, the launcher path, the safe-mode return code
 * and temp folder, and the extract root.
 */
using Interfaces.Core;

namespace Interfaces
{
    public interface ISetupConfig
    {
        SetupMode ConfiguredMode { get; set; }
        bool IsBaseDriverInstallationScheduled { get; }
        bool IsUiInstallationScheduled { get; }
        string NativeLauncherPath { get; }
        uint SafeModeReturnCode { get; }
        ISecureDirectory SafeModeTempDirectory { get; }
        string ExtractDriversRootPath { get; }
    }
}
